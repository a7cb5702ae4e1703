namespace BR.Master.Projects
{
    /// <summary>A project kept on the master, in versions; one of them is the current one.</summary>
    public class MasterProject
    {
        public long Id { get; set; }

        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        /// <summary>The current version; null while none was uploaded.</summary>
        public string? Version { get; set; }
    }

    /// <summary>
    /// The projects of the master that the signed-in user may see. Every call needs a connection:
    /// without one it throws <see cref="InvalidOperationException"/>, and a refusal of the master
    /// comes as <see cref="HttpRequestException"/>.
    /// </summary>
    public interface IMasterProjects
    {
        /// <summary>Whether the master is connected, so that the calls below can be made.</summary>
        bool IsConnected { get; }

        Task<IReadOnlyList<MasterProject>> GetProjectsAsync(CancellationToken cancellationToken = default);

        /// <summary>Creates an empty project on the master, to upload versions to.</summary>
        Task<MasterProject> CreateProjectAsync(string name, string description, CancellationToken cancellationToken = default);

        /// <summary>Uploads a version of the project: the project's folder as an archive.</summary>
        /// <param name="makeCurrent">Whether the version becomes the project's current one.</param>
        Task UploadVersionAsync(long projectId, string version, Stream archive, bool makeCurrent, CancellationToken cancellationToken = default);

        /// <summary>Downloads the archive of a version of the project into <paramref name="destination"/>.</summary>
        /// <param name="version">The version; null for the current one.</param>
        Task DownloadVersionAsync(long projectId, string? version, Stream destination, CancellationToken cancellationToken = default);
    }
}
