using System.IO.Abstractions;
using BR.Engine;
using BR.NuGet;
using Evvivio.Common.Extensions;
using Evvivio.Licensing;
using Splat;

namespace Evvivio.Registrations
{
    /// <summary>Registers the shared engine services in Splat, each a lazy singleton.</summary>
    public static class CoreRegistrations
    {
        /// <summary>Registers <see cref="IFileSystem"/> as the real file system.</summary>
        public static IMutableDependencyResolver RegisterFileSystem(this IMutableDependencyResolver resolver)
        {
            ArgumentNullException.ThrowIfNull(resolver);
            resolver.RegisterLazySingleton<IFileSystem>(() => new FileSystem());
            return resolver;
        }

        /// <summary>Registers <see cref="ILicenseValidator"/> as the check of the local licence file.</summary>
        public static IMutableDependencyResolver RegisterValidateLicense(this IMutableDependencyResolver resolver)
        {
            ArgumentNullException.ThrowIfNull(resolver);
            resolver.RegisterLazySingleton<ILicenseValidator>(() => new LocalLicenseValidator());
            return resolver;
        }

        /// <summary>Registers <see cref="IExpressionCoder"/> over Roslyn scripting.</summary>
        public static IMutableDependencyResolver RegisterCoder(this IMutableDependencyResolver resolver)
        {
            ArgumentNullException.ThrowIfNull(resolver);
            resolver.RegisterLazySingleton<IExpressionCoder>(() => new RoslynExpressionCoder());
            return resolver;
        }

        /// <summary>
        /// Registers <see cref="IPackagesConfigFactory"/>; it takes <see cref="IFileSystem"/> from Splat when it is first
        /// resolved (see <see cref="RegisterFileSystem"/>).
        /// </summary>
        public static IMutableDependencyResolver RegisterPackagesConfigFactory(this IMutableDependencyResolver resolver)
        {
            ArgumentNullException.ThrowIfNull(resolver);
            resolver.RegisterLazySingleton<IPackagesConfigFactory>(() => new PackagesConfigFactory(Locator.Current.GetRequiredService<IFileSystem>()));
            return resolver;
        }
    }
}
