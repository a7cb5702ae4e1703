using BR.Dependencies;
using NuGet.Packaging;
using NuGet.Packaging.Core;

namespace BR.NuGet
{
    /// <summary>
    /// The packages installed for the user rather than for one project: a <c>packages.config</c> kept in the
    /// suite's package folder (<see cref="ILocalDependencyFolderFactory"/>), read and written like a project's.
    /// </summary>
    public interface IPackagesConfigLocal
    {
        /// <summary>The <c>packages.config</c> file; it need not exist yet.</summary>
        string FilePath { get; }

        /// <summary>The packages listed; empty when the file is absent.</summary>
        /// <exception cref="PackagesConfigReaderException">The file is not a valid packages.config.</exception>
        IReadOnlyList<PackageReference> Read();

        /// <summary>Lists the package, in place of any version of it listed before.</summary>
        void AddOrUpdate(PackageIdentity package);

        /// <summary>Takes the package (any version; the id is compared case-insensitively) off the list.</summary>
        /// <returns>Whether it was listed.</returns>
        bool Remove(string packageId);
    }

    public class PackagesConfigLocal : IPackagesConfigLocal
    {
        private readonly IPackagesConfigFactory _packagesConfigFactory;
        private readonly ILocalDependencyFolderFactory _folderFactory;
        private readonly INuGetFrameworkProvider _frameworkProvider;
        private readonly object _lock = new();

        public PackagesConfigLocal(IPackagesConfigFactory packagesConfigFactory, ILocalDependencyFolderFactory folderFactory, INuGetFrameworkProvider frameworkProvider)
        {
            _packagesConfigFactory = packagesConfigFactory;
            _folderFactory = folderFactory;
            _frameworkProvider = frameworkProvider;
        }

        public string FilePath => _packagesConfigFactory.GetPath(_folderFactory.GetPackagesFolder());

        public IReadOnlyList<PackageReference> Read()
        {
            lock (_lock)
            {
                return _packagesConfigFactory.Read(_folderFactory.GetPackagesFolder());
            }
        }

        public void AddOrUpdate(PackageIdentity package)
        {
            ArgumentNullException.ThrowIfNull(package);
            lock (_lock)
            {
                var folder = _folderFactory.GetPackagesFolder();
                var packages = _packagesConfigFactory.Read(folder)
                    .Where(p => !string.Equals(p.PackageIdentity.Id, package.Id, StringComparison.OrdinalIgnoreCase))
                    .Append(new PackageReference(package, _frameworkProvider.TargetFramework))
                    .OrderBy(p => p.PackageIdentity.Id, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                _packagesConfigFactory.Write(folder, packages);
            }
        }

        public bool Remove(string packageId)
        {
            lock (_lock)
            {
                var folder = _folderFactory.GetPackagesFolder();
                var packages = _packagesConfigFactory.Read(folder);
                var kept = packages.Where(p => !string.Equals(p.PackageIdentity.Id, packageId, StringComparison.OrdinalIgnoreCase)).ToList();
                if (kept.Count == packages.Count)
                {
                    return false;
                }

                _packagesConfigFactory.Write(folder, kept);
                return true;
            }
        }
    }
}
