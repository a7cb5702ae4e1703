using BR.NuGet;
using EvvivioRpa.Assemblies;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BR.Dependencies
{
    /// <summary>
    /// The registrations of the package services that the Studio's start-up makes one by one. Each
    /// registers a singleton once, however often it is called, and leaves a registration made
    /// before it in place.
    /// </summary>
    public static class DependencyServiceCollectionExtensions
    {
        /// <summary>Registers <see cref="INativeLibraryManager"/> as <see cref="NativeLibraryManager"/>.</summary>
        public static IServiceCollection AddNativeLibraryManager(this IServiceCollection services)
        {
            services.TryAddSingleton<INativeLibraryManager, NativeLibraryManager>();
            return services;
        }

        /// <summary>Registers <see cref="INativeLibrarySearcher"/> as <see cref="NativeLibrarySearcher"/>.</summary>
        public static IServiceCollection AddNativeLibrarySearcher(this IServiceCollection services)
        {
            services.TryAddSingleton<INativeLibrarySearcher, NativeLibrarySearcher>();
            return services;
        }

        /// <summary>
        /// Registers <see cref="ILocalDependencyConfig"/> as <see cref="LocalDependencyConfig"/>; it needs
        /// <see cref="ILocalDependencyFolderFactory"/> (<see cref="LocalDependencyFolderFactoryServiceCollectionExtensions.AddLocalDependencyFolderFactory"/>).
        /// </summary>
        public static IServiceCollection AddLocalDependencyConfig(this IServiceCollection services)
        {
            services.TryAddSingleton<ILocalDependencyConfig, LocalDependencyConfig>();
            return services;
        }

        /// <summary>
        /// Registers <see cref="IPackagesConfigLocal"/> as <see cref="PackagesConfigLocal"/>; it needs
        /// <see cref="IPackagesConfigFactory"/>, <see cref="ILocalDependencyFolderFactory"/> and <see cref="INuGetFrameworkProvider"/>.
        /// </summary>
        public static IServiceCollection AddPackagesConfigLocal(this IServiceCollection services)
        {
            services.TryAddSingleton<IPackagesConfigLocal, PackagesConfigLocal>();
            return services;
        }
    }
}
