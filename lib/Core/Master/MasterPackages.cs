namespace BR.Master.Packages
{
    /// <summary>A package of the master's storage, with its versions; the metadata is the newest added version's.</summary>
    public class MasterPackage
    {
        public string Id { get; set; } = "";

        /// <summary>The versions the storage holds, as their packages write them.</summary>
        public List<string> Versions { get; set; } = new();

        public string? Title { get; set; }

        public string? Description { get; set; }

        public string? Authors { get; set; }

        /// <summary>The package's owners: the company that publishes it.</summary>
        public string? Owners { get; set; }

        /// <summary>The image the package embeds as its icon; null when it has none.</summary>
        public byte[]? Icon { get; set; }
    }

    /// <summary>
    /// The master's package storage: the step libraries (NuGet packages) that projects depend on. Without a
    /// connection the calls throw <see cref="InvalidOperationException"/>; a refusal of the master, or a
    /// version it does not have, comes as <see cref="HttpRequestException"/>.
    /// </summary>
    public interface IMasterPackages
    {
        bool IsConnected { get; }

        /// <summary>The storage's packages: <c>GET api/packages</c>.</summary>
        Task<IReadOnlyList<MasterPackage>> GetPackagesAsync(CancellationToken cancellationToken = default);

        /// <summary>Writes the <c>.nupkg</c> of a version to <paramref name="destination"/>: <c>GET api/packages/{id}/{version}</c>.</summary>
        Task DownloadPackageAsync(string id, string version, Stream destination, CancellationToken cancellationToken = default);
    }
}
