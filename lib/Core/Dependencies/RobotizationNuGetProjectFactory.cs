using BR.Dependencies.Services;
using BR.NuGet;
using Evvivio.Activities.Metadata;
using EvvivioRpa.Assemblies;
using NuGet.Packaging.Core;

namespace EvvivioRpa.Nuget
{
    /// <summary>The packages of one robot project, as they are loaded into the running program.</summary>
    public interface IRobotizationNuGetProject
    {
        string ProjectDirectory { get; }

        /// <summary>
        /// Finds the package among the extracted packages of the machine (<see cref="IGlobalCacheService"/>), makes its
        /// native libraries known and loads its assemblies. <see cref="PackageLoad.InstallPath"/> is null when the
        /// package was not found; <see cref="PackageLoad.Dependency"/> is null when it did not load completely (the
        /// errors are recorded by <see cref="ILocalDependencyService"/>).
        /// </summary>
        PackageLoad LoadPackage(PackageIdentity identity);
    }

    /// <summary>Where a package was found, and what was loaded from it.</summary>
    public sealed record PackageLoad(string? InstallPath, LocalDependency? Dependency);

    /// <summary>Makes the <see cref="IRobotizationNuGetProject"/> of a project folder.</summary>
    public interface IRobotizationNuGetProjectFactory
    {
        IRobotizationNuGetProject Create(string projectDirectory);
    }

    public class RobotizationNuGetProjectFactory : IRobotizationNuGetProjectFactory
    {
        private readonly ILocalDependencyService _localDependencyService;
        private readonly INativeLibrarySearcher? _nativeLibrarySearcher;
        private readonly INativeLibraryManager? _nativeLibraryManager;
        private readonly IGlobalCacheService _globalCache;

        /// <param name="assemblyLoadContextService">The loader that <paramref name="localDependencyService"/> loads into;
        /// the projects go through the latter and do not call it themselves.</param>
        /// <param name="frameworkProvider">The framework that <paramref name="localDependencyService"/> and
        /// <paramref name="globalCache"/> choose for; the projects do not read it themselves.</param>
        /// <param name="nativeLibrarySearcher">With <paramref name="nativeLibraryManager"/>: when either is null, the
        /// packages' native libraries are left to the system's own search.</param>
        public RobotizationNuGetProjectFactory(ILocalDependencyService localDependencyService, IAssemblyLoadContextService assemblyLoadContextService,
            INuGetFrameworkProvider frameworkProvider, INativeLibrarySearcher? nativeLibrarySearcher, INativeLibraryManager? nativeLibraryManager,
            IGlobalCacheService globalCache)
        {
            _localDependencyService = localDependencyService;
            _nativeLibrarySearcher = nativeLibrarySearcher;
            _nativeLibraryManager = nativeLibraryManager;
            _globalCache = globalCache;
        }

        public IRobotizationNuGetProject Create(string projectDirectory) => new Project(projectDirectory, this);

        private sealed class Project(string projectDirectory, RobotizationNuGetProjectFactory services) : IRobotizationNuGetProject
        {
            public string ProjectDirectory { get; } = projectDirectory;

            public PackageLoad LoadPackage(PackageIdentity identity)
            {
                var installPath = services._globalCache.FindPackage(identity);
                if (installPath == null)
                {
                    return new PackageLoad(null, null);
                }

                if (services._nativeLibrarySearcher != null && services._nativeLibraryManager != null)
                {
                    foreach (var library in services._nativeLibrarySearcher.FindNativeLibraries(installPath))
                    {
                        services._nativeLibraryManager.Register(library);
                    }
                }

                return new PackageLoad(installPath, services._localDependencyService.LoadPackage(identity, installPath));
            }
        }
    }
}
