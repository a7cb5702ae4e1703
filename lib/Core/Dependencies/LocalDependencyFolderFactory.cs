using System.IO.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BR.Dependencies
{
    /// <summary>The per-user folder where the packages of projects are kept.</summary>
    public interface ILocalDependencyFolderFactory
    {
        /// <summary>The folder's full path; the folder is created when missing.</summary>
        string GetPackagesFolder();
    }

    /// <summary>
    /// The folder named by the environment variable <see cref="PackagesDirVariable"/>, else
    /// <c>LocalApplicationData/EvvivioRpa/Packages</c>.
    /// </summary>
    public class LocalDependencyFolderFactory : ILocalDependencyFolderFactory
    {
        public const string PackagesDirVariable = "EVVIVIO_PACKAGES_DIR";

        private readonly IFileSystem _fileSystem;

        public LocalDependencyFolderFactory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public string GetPackagesFolder()
        {
            var folder = Environment.GetEnvironmentVariable(PackagesDirVariable);
            if (string.IsNullOrWhiteSpace(folder))
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                // Empty only when the user has no home folder at all (HOME unset on Linux).
                if (string.IsNullOrEmpty(appData))
                {
                    appData = _fileSystem.Path.GetTempPath();
                }

                folder = _fileSystem.Path.Combine(appData, "EvvivioRpa", "Packages");
            }

            folder = _fileSystem.Path.GetFullPath(folder);
            _fileSystem.Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public static class LocalDependencyFolderFactoryServiceCollectionExtensions
    {
        /// <summary>Registers <see cref="ILocalDependencyFolderFactory"/> as a singleton (once, however often called); it needs <see cref="IFileSystem"/>.</summary>
        public static IServiceCollection AddLocalDependencyFolderFactory(this IServiceCollection services)
        {
            services.TryAddSingleton<ILocalDependencyFolderFactory, LocalDependencyFolderFactory>();
            return services;
        }
    }
}
