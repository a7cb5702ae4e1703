using System.IO.Abstractions;
using BR.NuGet;
using EvvivioRpa.Nuget;
using NuGet.Packaging;
using NuGet.Packaging.Core;

namespace BR.Dependencies.Services
{
    /// <summary>The extracted packages on this machine, looked up on disk only.</summary>
    public interface IGlobalCacheService
    {
        /// <summary>
        /// The folders packages are looked for in, in order: the local dependency folder, then NuGet's global packages
        /// folder (<see cref="RpaPackageManager.GetGlobalPackagesFolder"/>).
        /// </summary>
        IReadOnlyList<string> Roots { get; }

        /// <summary>
        /// The folder of the extracted package (<c>id/version</c> with its <c>id.nuspec</c>) in the first root holding it,
        /// else the folder it is extracted to from its <c>.nupkg</c> in the local dependency folder; null when neither exists.
        /// </summary>
        /// <exception cref="InvalidDataException">The <c>.nupkg</c> holds another package, or an entry outside it.</exception>
        string? FindPackage(PackageIdentity identity);
    }

    public class GlobalCacheService : IGlobalCacheService
    {
        private readonly INuGetFrameworkProvider _frameworkProvider;
        private readonly IFileSystem _fileSystem;
        private readonly ILocalDependencyFolderFactory _folderFactory;

        public GlobalCacheService(INuGetFrameworkProvider frameworkProvider, IFileSystem fileSystem, ILocalDependencyFolderFactory folderFactory)
        {
            _frameworkProvider = frameworkProvider;
            _fileSystem = fileSystem;
            _folderFactory = folderFactory;
        }

        public IReadOnlyList<string> Roots => new[] { _folderFactory.GetPackagesFolder(), RpaPackageManager.GetGlobalPackagesFolder() };

        /// <remarks>
        /// Of two roots holding the package, one whose lib folders fit the suite's framework (or that has none) is
        /// taken before one whose don't.
        /// </remarks>
        public string? FindPackage(PackageIdentity identity)
        {
            var roots = Roots;
            var found = roots.Select(root => new VersionFolderPathResolver(root))
                .Where(resolver => _fileSystem.File.Exists(resolver.GetManifestFilePath(identity.Id, identity.Version)))
                .Select(resolver => resolver.GetInstallPath(identity.Id, identity.Version))
                .ToList();
            return found.Count switch
            {
                0 => ExtractFromNupkg(identity, roots[0]),
                1 => found[0],
                _ => found.FirstOrDefault(Fits) ?? found[0]
            };
        }

        private bool Fits(string installPath)
        {
            using var reader = new PackageFolderReader(installPath);
            var libGroups = reader.GetLibItems().ToList();
            return libGroups.Count == 0 || _frameworkProvider.GetNearest(libGroups) != null;
        }

        /// <summary>
        /// Extracts <c>Id.Version.nupkg</c> (at the top of the local folder or in its <c>id/version</c> folder) into
        /// <c>id/version</c> of the local folder, the manifest last so that a broken extraction is not taken as done.
        /// </summary>
        private string? ExtractFromNupkg(PackageIdentity identity, string localFolder)
        {
            var resolver = new VersionFolderPathResolver(localFolder);
            var names = new[] { $"{identity.Id}.{identity.Version.ToNormalizedString()}.nupkg", $"{identity.Id}.{identity.Version.OriginalVersion}.nupkg" };
            var nupkg = new[] { resolver.GetPackageFilePath(identity.Id, identity.Version) }
                .Concat(_fileSystem.Directory.EnumerateFiles(localFolder, "*.nupkg")
                    .Where(f => names.Contains(_fileSystem.Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)))
                .FirstOrDefault(_fileSystem.File.Exists);
            if (nupkg == null)
            {
                return null;
            }

            using var reader = new PackageArchiveReader(_fileSystem.File.OpenRead(nupkg));
            var found = reader.GetIdentity();
            if (!found.Equals(identity))
            {
                throw new InvalidDataException($"{nupkg} holds {found}, not {identity}.");
            }

            var installPath = _fileSystem.Path.GetFullPath(resolver.GetInstallPath(identity.Id, identity.Version));
            var nuspec = reader.GetNuspecFile();
            foreach (var file in reader.GetFiles().Where(f => f != nuspec && PackageHelper.IsPackageFile(f, PackageSaveMode.Files)))
            {
                Copy(reader, file, InsideFolder(installPath, file));
            }

            Copy(reader, nuspec, resolver.GetManifestFilePath(identity.Id, identity.Version));
            return installPath;
        }

        private void Copy(PackageArchiveReader reader, string file, string destination)
        {
            _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(destination)!);
            using var source = reader.GetStream(file);
            using var target = _fileSystem.File.Create(destination);
            source.CopyTo(target);
        }

        private string InsideFolder(string folder, string relativePath)
        {
            var path = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(folder, relativePath));
            return path.StartsWith(folder + _fileSystem.Path.DirectorySeparatorChar, StringComparison.Ordinal)
                ? path
                : throw new InvalidDataException($"The package entry {relativePath} points outside the package.");
        }
    }
}
