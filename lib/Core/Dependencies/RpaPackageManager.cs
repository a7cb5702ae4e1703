using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Xml;
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.Logic;
using BR.NuGet;
using Evvivio.Activities.Metadata;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;

namespace EvvivioRpa.Nuget
{
    /// <summary>
    /// Loads the packages listed in a project's <c>packages.config</c> from disk only (no network): each is looked
    /// for, extracted, in the local dependency folder, then in the NuGet global packages folder, then as a
    /// <c>.nupkg</c> in the local dependency folder (extracted there on first use). The assemblies of the best
    /// <c>lib/&lt;framework&gt;</c> (or <c>runtimes/&lt;rid&gt;/lib/&lt;framework&gt;</c>) folder are loaded through
    /// <see cref="IAssemblyLoadContextService"/>. A package that cannot be found or loaded is recorded in
    /// <see cref="ILoadNugetErrorService"/> and the others still load.
    /// </summary>
    public class RpaPackageManager : IRpaPackageManager
    {
        /// <summary>The environment variable that moves the NuGet global packages folder.</summary>
        public const string GlobalPackagesVariable = "NUGET_PACKAGES";

        private readonly IFileSystem _fileSystem;
        private readonly INuGetFrameworkProvider _frameworkProvider;
        private readonly IPackagesConfigFactory _packagesConfigFactory;
        private readonly ILocalDependencyFolderFactory _folderFactory;
        private readonly IAssemblyLoadContextService _assemblyLoader;
        private readonly ILoadNugetErrorService _errors;
        private readonly ILocalDependencyStore _store;
        private readonly IRuntimeInformationProvider _runtime;

        public RpaPackageManager(IFileSystem fileSystem, INuGetFrameworkProvider frameworkProvider, IPackagesConfigFactory packagesConfigFactory,
            ILocalDependencyFolderFactory folderFactory, IAssemblyLoadContextService assemblyLoader, ILoadNugetErrorService errors,
            ILocalDependencyStore store, IRuntimeInformationProvider runtime)
        {
            _fileSystem = fileSystem;
            _frameworkProvider = frameworkProvider;
            _packagesConfigFactory = packagesConfigFactory;
            _folderFactory = folderFactory;
            _assemblyLoader = assemblyLoader;
            _errors = errors;
            _store = store;
            _runtime = runtime;
        }

        /// <summary>
        /// Loads the packages of the project's folder, as <see cref="BR.Logic.Savers.FileSaver"/> read it; a project
        /// with no folder is recorded as an error and nothing is loaded.
        /// </summary>
        public Task LoadPackagesAsync(Project project, CancellationToken cancellationToken)
        {
            if (project.Directory is null)
            {
                _errors.AddError(new LoadNugetError(PackagesConfigFactory.FileName, null,
                    $"The folder of project '{project.Name}' is not known, so its packages were not loaded."));
                return Task.CompletedTask;
            }

            return LoadPackagesAsync(project, project.Directory, cancellationToken);
        }

        /// <summary>Loads the packages of the <c>packages.config</c> in <paramref name="projectDirectory"/>.</summary>
        /// <returns>The packages that loaded completely; each is also added to <see cref="ILocalDependencyStore"/>.</returns>
        public Task<IReadOnlyList<LocalDependency>> LoadPackagesAsync(Project project, string projectDirectory, CancellationToken cancellationToken)
            => Task.Run(() => LoadPackages(projectDirectory, cancellationToken), cancellationToken);

        /// <summary>The NuGet global packages folder: <c>NUGET_PACKAGES</c>, else <c>~/.nuget/packages</c>.</summary>
        public static string GetGlobalPackagesFolder()
        {
            var folder = Environment.GetEnvironmentVariable(GlobalPackagesVariable);
            return string.IsNullOrWhiteSpace(folder) ? SettingsUtility.DefaultGlobalPackagesFolderPath : Path.GetFullPath(folder);
        }

        private IReadOnlyList<LocalDependency> LoadPackages(string projectDirectory, CancellationToken cancellationToken)
        {
            IReadOnlyList<PackageReference> references;
            string localFolder;
            try
            {
                references = _packagesConfigFactory.Read(projectDirectory);
                localFolder = _folderFactory.GetPackagesFolder();
            }
            catch (Exception e) when (e is PackagesConfigReaderException or XmlException or IOException or UnauthorizedAccessException)
            {
                _errors.AddError(new LoadNugetError(PackagesConfigFactory.FileName, null, e.Message, e));
                return Array.Empty<LocalDependency>();
            }

            var roots = new[] { localFolder, GetGlobalPackagesFolder() };
            var loaded = new List<LocalDependency>();
            foreach (var reference in references)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var identity = reference.PackageIdentity;
                try
                {
                    var installPath = FindExtracted(identity, roots) ?? ExtractFromNupkg(identity, localFolder);
                    if (installPath == null)
                    {
                        AddError(identity, $"Not found in {roots[0]} or {roots[1]}.");
                        continue;
                    }

                    if (LoadPackage(identity, installPath) is { } dependency)
                    {
                        _store.Add(dependency);
                        loaded.Add(dependency);
                    }
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    AddError(identity, e.Message, e);
                }
            }

            return loaded;
        }

        /// <summary>The package's folder in the first root holding it extracted (its <c>id.nuspec</c> written); null if none.</summary>
        private string? FindExtracted(PackageIdentity identity, IEnumerable<string> roots)
        {
            foreach (var root in roots)
            {
                var resolver = new VersionFolderPathResolver(root);
                if (_fileSystem.File.Exists(resolver.GetManifestFilePath(identity.Id, identity.Version)))
                {
                    return resolver.GetInstallPath(identity.Id, identity.Version);
                }
            }

            return null;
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

        /// <summary>Loads the package's assemblies; null (errors recorded) unless every one loaded.</summary>
        private LocalDependency? LoadPackage(PackageIdentity identity, string installPath)
        {
            using var reader = new PackageFolderReader(installPath);
            var libGroups = reader.GetLibItems().ToList();
            var group = SelectRuntimeGroup(reader) ?? _frameworkProvider.GetNearest(libGroups);
            if (group == null && libGroups.Count > 0)
            {
                AddError(identity, $"None of its lib folders ({string.Join(", ", libGroups.Select(g => g.TargetFramework.GetShortFolderName()))}) fits {_frameworkProvider.TargetFramework.GetShortFolderName()}.");
                return null;
            }

            var assemblies = new List<System.Reflection.Assembly>();
            var failed = false;
            // Only the group folder's own .dll files: satellite resource assemblies in sub-folders are found by the runtime.
            foreach (var item in group?.Items ?? Enumerable.Empty<string>())
            {
                var depth = item.StartsWith("runtimes/", StringComparison.Ordinal) ? 5 : 3;
                if (!item.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || item.Split('/').Length != depth)
                {
                    continue;
                }

                try
                {
                    assemblies.Add(_assemblyLoader.LoadFromAssemblyPath(_fileSystem.Path.Combine(installPath, item.Replace('/', _fileSystem.Path.DirectorySeparatorChar))));
                }
                catch (Exception e) when (e is IOException or BadImageFormatException or UnauthorizedAccessException)
                {
                    AddError(identity, $"{item}: {e.Message}", e);
                    failed = true;
                }
            }

            return failed ? null : new LocalDependency(identity, installPath, assemblies);
        }

        /// <summary>
        /// The best <c>runtimes/&lt;rid&gt;/lib/&lt;framework&gt;</c> group for this machine, trying the exact runtime
        /// identifier, then its operating system alone, then <c>unix</c> off Windows (a short chain, not NuGet's runtime graph).
        /// </summary>
        private FrameworkSpecificGroup? SelectRuntimeGroup(PackageFolderReader reader)
        {
            var byRid = reader.GetFiles("runtimes")
                .Select(f => f.Split('/'))
                .Where(p => p.Length == 5 && p[2] == "lib")
                .GroupBy(p => (Rid: p[1], Framework: p[3]))
                .Select(g => (g.Key.Rid, Group: new FrameworkSpecificGroup(NuGetFramework.ParseFolder(g.Key.Framework), g.Select(p => string.Join('/', p)))))
                .ToList();
            if (byRid.Count == 0)
            {
                return null;
            }

            var rid = _runtime.RuntimeIdentifier;
            var chain = new List<string> { rid, rid.Split('-')[0] };
            if (!_runtime.IsOSPlatform(OSPlatform.Windows))
            {
                chain.Add("unix");
            }

            return chain.Select(r => _frameworkProvider.GetNearest(byRid.Where(g => string.Equals(g.Rid, r, StringComparison.OrdinalIgnoreCase)).Select(g => g.Group)))
                .FirstOrDefault(g => g != null);
        }

        private void AddError(PackageIdentity identity, string message, Exception? exception = null)
            => _errors.AddError(new LoadNugetError(identity.Id, identity.Version.ToNormalizedString(), message, exception));
    }
}
