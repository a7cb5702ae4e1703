using System.IO.Abstractions;
using System.Xml;
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.Logic;
using BR.NuGet;
using Evvivio.Activities.Metadata;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using NuGet.Configuration;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using Splat;

namespace EvvivioRpa.Nuget
{
    /// <summary>
    /// Loads the packages listed in a project's <c>packages.config</c> from disk only (no network): each is looked
    /// for, extracted, in the local dependency folder, then in the NuGet global packages folder, then as a
    /// <c>.nupkg</c> in the local dependency folder (extracted there on first use; <see cref="IGlobalCacheService"/>).
    /// The assemblies of the best <c>lib/&lt;framework&gt;</c> (or <c>runtimes/&lt;rid&gt;/lib/&lt;framework&gt;</c>)
    /// folder are loaded through <see cref="IAssemblyLoadContextService"/> (<see cref="ILocalDependencyService"/>).
    /// A package that cannot be found or loaded is recorded in <see cref="ILoadNugetErrorService"/> and the others
    /// still load.
    /// </summary>
    public class RpaPackageManager : IRpaPackageManager
    {
        /// <summary>The environment variable that moves the NuGet global packages folder.</summary>
        public const string GlobalPackagesVariable = "NUGET_PACKAGES";

        private readonly IPackagesConfigFactory _packagesConfigFactory;
        private readonly IGlobalCacheService _globalCache;
        private readonly IRobotizationNuGetProjectFactory _projectFactory;
        private readonly ILoadNugetErrorService _errors;
        private readonly ILocalDependencyStore? _store;

        /// <summary>The Runner's form: native libraries are left to the system's own search.</summary>
        public RpaPackageManager(IFileSystem fileSystem, INuGetFrameworkProvider frameworkProvider, IPackagesConfigFactory packagesConfigFactory,
            ILocalDependencyFolderFactory folderFactory, IAssemblyLoadContextService assemblyLoader, ILoadNugetErrorService errors,
            ILocalDependencyStore store, IRuntimeInformationProvider runtime)
        {
            _packagesConfigFactory = packagesConfigFactory;
            _globalCache = new GlobalCacheService(frameworkProvider, fileSystem, folderFactory);
            var localDependencyService = new LocalDependencyService(assemblyLoader, frameworkProvider, new RuntimeIdentifierHelper(runtime), errors);
            _projectFactory = new RobotizationNuGetProjectFactory(localDependencyService, assemblyLoader, frameworkProvider, null, null, _globalCache);
            _errors = errors;
            _store = store;
        }

        /// <summary>
        /// The Studio's form (its Splat registrations build it): the packages are found in
        /// <paramref name="globalCache"/> and loaded by the projects of <paramref name="projectFactory"/>, which hold
        /// the local dependency service and the native library searcher and manager (so this class does not call
        /// <paramref name="localDependencyService"/>, <paramref name="nativeLibrarySearcher"/>,
        /// <paramref name="nativeLibraryManager"/>, <paramref name="frameworkProvider"/> or
        /// <paramref name="folderFactory"/> itself). A project's <c>packages.config</c> is read from
        /// <paramref name="fileSystem"/>; what loads is added to the <see cref="ILocalDependencyStore"/> registered in
        /// Splat when this is built, if there is one. A container that could fill both forms would find them
        /// ambiguous (neither's parameters hold the other's), so this form is built by a factory, as the Studio's
        /// Splat registrations do.
        /// </summary>
        public RpaPackageManager(IFileSystem fileSystem, INuGetFrameworkProvider frameworkProvider, IRobotizationNuGetProjectFactory projectFactory,
            IGlobalCacheService globalCache, ILocalDependencyService localDependencyService, ILocalDependencyFolderFactory folderFactory,
            ILoadNugetErrorService errors, INativeLibrarySearcher nativeLibrarySearcher, INativeLibraryManager nativeLibraryManager)
        {
            _packagesConfigFactory = new PackagesConfigFactory(fileSystem);
            _globalCache = globalCache;
            _projectFactory = projectFactory;
            _errors = errors;
            _store = Locator.Current.GetService<ILocalDependencyStore>();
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
            // DefaultGlobalPackagesFolderPath is relative ("packages/"): NuGet puts it in its home folder, ~/.nuget.
            return string.IsNullOrWhiteSpace(folder)
                ? Path.Combine(NuGet.Common.NuGetEnvironment.GetFolderPath(NuGet.Common.NuGetFolderPath.NuGetHome), SettingsUtility.DefaultGlobalPackagesFolderPath)
                : Path.GetFullPath(folder);
        }

        private IReadOnlyList<LocalDependency> LoadPackages(string projectDirectory, CancellationToken cancellationToken)
        {
            IReadOnlyList<PackageReference> references;
            IReadOnlyList<string> roots;
            try
            {
                references = _packagesConfigFactory.Read(projectDirectory);
                // Creates the local dependency folder when it is missing.
                roots = _globalCache.Roots;
            }
            catch (Exception e) when (e is PackagesConfigReaderException or XmlException or IOException or UnauthorizedAccessException)
            {
                _errors.AddError(new LoadNugetError(PackagesConfigFactory.FileName, null, e.Message, e));
                return Array.Empty<LocalDependency>();
            }

            var project = _projectFactory.Create(projectDirectory);
            var loaded = new List<LocalDependency>();
            foreach (var reference in references)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var identity = reference.PackageIdentity;
                try
                {
                    var load = project.LoadPackage(identity);
                    if (load.InstallPath == null)
                    {
                        AddError(identity, $"Not found in {string.Join(" or ", roots)}.");
                    }
                    else if (load.Dependency is { } dependency)
                    {
                        _store?.Add(dependency);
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

        private void AddError(PackageIdentity identity, string message, Exception? exception = null)
            => _errors.AddError(new LoadNugetError(identity.Id, identity.Version.ToNormalizedString(), message, exception));
    }
}
