using EvvivioRpa.Nuget;

namespace BR.Dependencies
{
    /// <summary>Where the packages of projects are looked for on this machine.</summary>
    public interface ILocalDependencyConfig
    {
        /// <summary>The suite's own package folder (<see cref="ILocalDependencyFolderFactory"/>), created when missing.</summary>
        string PackagesFolder { get; }

        /// <summary>NuGet's global packages folder: <c>NUGET_PACKAGES</c>, else <c>~/.nuget/packages</c>.</summary>
        string GlobalPackagesFolder { get; }

        /// <summary>The folders an extracted package is looked for in, in order: <see cref="PackagesFolder"/>, then <see cref="GlobalPackagesFolder"/>.</summary>
        IReadOnlyList<string> SearchFolders { get; }
    }

    /// <summary>
    /// The folders <see cref="RpaPackageManager"/> loads packages from. They are read once, when first asked
    /// for, so a change of the environment variables later on does not move them.
    /// </summary>
    public class LocalDependencyConfig : ILocalDependencyConfig
    {
        private readonly Lazy<string> _packagesFolder;
        private readonly Lazy<string> _globalPackagesFolder = new(RpaPackageManager.GetGlobalPackagesFolder);

        public LocalDependencyConfig(ILocalDependencyFolderFactory folderFactory)
        {
            _packagesFolder = new Lazy<string>(folderFactory.GetPackagesFolder);
        }

        public string PackagesFolder => _packagesFolder.Value;

        public string GlobalPackagesFolder => _globalPackagesFolder.Value;

        public IReadOnlyList<string> SearchFolders => new[] { PackagesFolder, GlobalPackagesFolder }.Distinct().ToList();
    }
}
