/*
 * Provides type-pair registration entry points, constant registration forwarded straight to
 * Locator.CurrentMutable, and SetupIOC, which wires concrete factories for NuGet,
 * dependency-loading, runtime-information and recorder services into Splat. For each of its
 * eighteen services, SetupIOC builds one Lazy<T> and exposes it both as Lazy<TInterface> and as
 * TInterface, so every resolve of a service shares one instance. The factories fetch their
 * constructor arguments from the given resolver only when a Lazy is first evaluated. Because of
 * that, the order of registrations does not matter, as long as all dependencies are registered
 * before the first resolve. Two attributes mark properties and constructors for generated
 * injection helpers.
 */
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.NuGet;
using Evvivio.Activities.Metadata;
using Evvivio.Common;
using EVVIVIO.Recorder.Options;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using EvvivioRpa.Nuget;
using EVVIVIO.Recorder.Rpc;
using System;
using System.IO.Abstractions;
using System.Runtime.CompilerServices;
using System.Threading;
using Studio.Reactive;
using Studio.RecorderIntegration;

namespace Splat
{
    /// <summary>
    /// Static methods for registering services without dependency injection support
    /// </summary>
    internal static class SplatRegistrations
    {
        /// <inheritdoc cref="Register{T}(LazyThreadSafetyMode)"/>
        public static void Register<TInterface, TConcrete>()
        {
        }
        /// <inheritdoc cref="Register{T}(LazyThreadSafetyMode)" />
        public static void Register<TInterface, TConcrete>(string contract)
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<TInterface, TConcrete>()
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<TInterface, TConcrete>(LazyThreadSafetyMode mode)
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<TInterface, TConcrete>(string contract)
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<TInterface, TConcrete>(string contract, LazyThreadSafetyMode mode)
        {
        }
        /// <inheritdoc cref="Register{T}(LazyThreadSafetyMode)" />
        public static void Register<T>()
        {
        }
        /// <inheritdoc cref="Register{T}(LazyThreadSafetyMode)" />
        public static void Register<T>(string contract)
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<T>()
        {
        }
        /// <inheritdoc cref="RegisterLazySingleton{T}(LazyThreadSafetyMode)" />
        public static void RegisterLazySingleton<T>(string contract)
        {
        }
        /// <inheritdoc cref="DependencyResolverMixins.RegisterConstant{T}(IMutableDependencyResolver,T,string?)" />
        public static void RegisterConstant<T>(T instance)
        {
            // Registers into the global mutable locator rather than a caller-supplied resolver;
            // with no contract this is the default registration for T.
            Locator.CurrentMutable.RegisterConstant(instance);
        }
        /// <inheritdoc cref="DependencyResolverMixins.RegisterConstant{T}(IMutableDependencyResolver,T,string?)" />
        public static void RegisterConstant<T>(T instance, string? contract)
        {
            // Passing a null contract gives the same default registration as the overload without
            // one.
            Locator.CurrentMutable.RegisterConstant(instance, contract);
        }
        /// <summary>
        /// Setup Splat registrations for dependency injection
        /// </summary>
        public static void SetupIOC()
        {
            // Locator.GetLocator() becomes the resolver from which every factory below reads its
            // dependencies.
            SetupIOCInternal(Locator.GetLocator());
        }
        /// <summary>
        /// Setup Splat registrations for dependency injection
        /// </summary>
        /// <param name="resolver">Resolver to use for registrations</param>
        public static void SetupIOC(IDependencyResolver resolver)
        {
            // The caller chooses where dependencies are looked up, but registrations still go to
            // Locator.CurrentMutable.
            SetupIOCInternal(resolver);
        }

        /// <summary>
        /// Lookups go through resolver while registrations go to Locator.CurrentMutable, so with
        /// the overload taking a resolver the two may differ.
        /// </summary>
        private static void SetupIOCInternal(IDependencyResolver resolver)
        {
            // Local helper that wraps one factory in a single Lazy and registers two views of it.
            void RegisterLazy<TInterface>(Func<TInterface> factory)
            {
                // The default Lazy mode is ExecutionAndPublication, so concurrent first resolves
                // run the factory once. If it throws, the exception is cached and rethrown on
                // later accesses, and a dependency cycle would make the reentrant Value access
                // throw InvalidOperationException.
                var lazy = new Lazy<TInterface>(factory);
                // Registering the Lazy itself lets a consumer hold the dependency without forcing
                // its construction.
                Locator.CurrentMutable.Register(() => lazy, typeof(Lazy<TInterface>));
                // This lambda runs on every resolve but returns the cached Value, which gives
                // singleton behaviour. Calling SetupIOC again registers new Lazy objects alongside
                // the earlier ones.
                Locator.CurrentMutable.Register(() => lazy.Value, typeof(TInterface));
            }

            RegisterLazy<IHttpClientService>(() => new HttpClientService());
            // The icon service fetches IHttpClientService only when it is itself created.
            // Resolving INugetService therefore constructs HttpClientService first, then
            // NugetIconService, then NugetOrgService.
            RegisterLazy<INugetIconService>(() => new NugetIconService(
                resolver.GetService<IHttpClientService>()));
            RegisterLazy<INugetService>(() => new NugetOrgService(
                resolver.GetService<INugetIconService>()));
            RegisterLazy<INuGetFrameworkProvider>(() => new NuGetFrameworkProvider());
            RegisterLazy<INuGetSettingsManager>(() => new NuGetSettingsManager(
                resolver.GetService<ILocalDependencyFolderFactory>()));
            // All six dependencies are fetched as plain instances when this factory runs, so each
            // is constructed then if it does not exist yet.
            RegisterLazy<IRobotizationNuGetProjectFactory>(() => new RobotizationNuGetProjectFactory(
                resolver.GetService<ILocalDependencyService>(),
                resolver.GetService<IAssemblyLoadContextService>(),
                resolver.GetService<INuGetFrameworkProvider>(),
                resolver.GetService<INativeLibrarySearcher>(),
                resolver.GetService<INativeLibraryManager>(),
                resolver.GetService<IGlobalCacheService>()));
            // Resolving this manager first constructs, through the nested factories, the project
            // factory, the global cache and the local dependency service before RpaPackageManager
            // itself.
            RegisterLazy<IRpaPackageManager>(() => new RpaPackageManager(
                resolver.GetService<IFileSystem>(),
                resolver.GetService<INuGetFrameworkProvider>(),
                resolver.GetService<IRobotizationNuGetProjectFactory>(),
                resolver.GetService<IGlobalCacheService>(),
                resolver.GetService<ILocalDependencyService>(),
                resolver.GetService<ILocalDependencyFolderFactory>(),
                resolver.GetService<ILoadNugetErrorService>(),
                resolver.GetService<INativeLibrarySearcher>(),
                resolver.GetService<INativeLibraryManager>()));
            // It is registered after its consumers above, which works because lookups happen only
            // when a factory runs.
            RegisterLazy<IGlobalCacheService>(() => new GlobalCacheService(
                resolver.GetService<INuGetFrameworkProvider>(),
                resolver.GetService<IFileSystem>(),
                resolver.GetService<ILocalDependencyFolderFactory>()));
            RegisterLazy<IRuntimeInformationProvider>(() => new SystemRuntimeInformationProvider());
            RegisterLazy<IRuntimeIdentifierHelper>(() => new RuntimeIdentifierHelper(
                resolver.GetService<IRuntimeInformationProvider>()));
            RegisterLazy<ILocalDependencyService>(() => new LocalDependencyService(
                resolver.GetService<IAssemblyLoadContextService>(),
                resolver.GetService<INuGetFrameworkProvider>(),
                resolver.GetService<IRuntimeIdentifierHelper>(),
                resolver.GetService<ILoadNugetErrorService>()));
            RegisterLazy<IAssemblyLoadContextService>(() => new AssemblyLoadContextService(
                resolver.GetService<INativeLibraryManager>()));
            RegisterLazy<IJsonRpcConnector>(() => new JsonRpcConnector());
            RegisterLazy<IRecorderActionToStepConverter>(() => new GlobalRecorderActionToStepConverter());
            // Depends on the options serializer registered on the next line, which is fine for the
            // same reason: lookup is deferred until first resolve.
            RegisterLazy<IRecorderApp>(() => new LocalRecorderApp(
                resolver.GetService<IJsonRpcConnector>(),
                resolver.GetService<IRecorderApplicationOptionsSerializer>()));
            RegisterLazy<IRecorderApplicationOptionsSerializer>(() => new RecorderApplicationOptionsJsonSerializer());
            RegisterLazy<IEventService>(() => new EventService());
            RegisterLazy<ILocalDependencyStore>(() => new MetadataLocalDependencyStore());
        }
    }

    /// <summary>
    /// A generated Splat dependency injection helper will automatically
    /// resolve a service for the given property
    /// </summary>
#nullable disable
    [AttributeUsage(AttributeTargets.Property)]
    internal class DependencyInjectionPropertyAttribute : Attribute
    {
    }
#nullable restore

    /// <summary>
    /// A generated Splat dependency injection helper will attempts to resolve services
    /// for constructor parameters. Prefer classes have parameterless constructors and properties
    /// decorated with DependencyInjectionProperyAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    internal class DependencyInjectionConstructorAttribute : Attribute
    {
    }
}
