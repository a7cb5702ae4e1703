/*
 * Extension methods chain service registrations onto a Splat IMutableDependencyResolver, and each
 * one returns the same resolver so startup code can call them one after another. Most register a
 * lazy singleton whose factory runs on the first resolve, but the script visual state manager is a
 * constant built at once. Visual providers are registered as named Func<IVisualProvider>
 * factories, one for each provider type and one for a CitrixVisualProvider<> wrapping it.
 * SplatRegistrationsServices names interface and implementation pairs through SplatRegistrations
 * and adds time and environment providers, while BuildsSplatRegistrations runs
 * SplatRegistrations.SetupIOC, which creates the factories for those same pairs in the global
 * locator.
 */
using Activities.Desktop.Linux.Core;
using Activities.SmartWeb;
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.NuGet;
using CitrixVisualProvider;
using Evvivio.Activities.Metadata;
using Evvivio.Common;
using EVVIVIO.Recorder.Options;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using EvvivioRpa.Nuget;
using EVVIVIO.Recorder.Rpc;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using Studio;
using Studio.Assistive;
using Studio.Helpers;
using Studio.Notifications;
using Studio.Notifications.Handlers;
using Studio.Project.Helpers;
using Studio.Reactive;
using Studio.RecorderIntegration;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate;
using Studio.ViewModels.ProjectScreen.Tools.ProjectVSTemplate.Interfaces;
using VisualProvider;
using Web.Core.VisualProvider;

namespace Splat
{
    /// <summary>
    /// Static methods for registering services without dependency injection support
    /// </summary>
    internal static class MutableResolverExtensions
    {
        internal static IMutableDependencyResolver RegisterScriptVisualStateManager(this IMutableDependencyResolver resolver)
        {
            // The instance is created here, at registration time, so every resolve returns this
            // one object even if nothing ever asks for it.
            return resolver.RegisterConstantAnd<IScriptVisualStateManager>(new EmptyScriptVisualStateManager());
        }
        internal static IMutableDependencyResolver RegisterStudioPlatformOptions(this IMutableDependencyResolver resolver)
        {
            // The factory runs only on the first resolve of IStudioPlatformOptions, and later
            // resolves reuse that instance.
            return resolver.RegisterLazySingletonAnd<IStudioPlatformOptions>(() => new AvaloniaStudioPlatformOptions());
        }
        internal static IMutableDependencyResolver UnregisterCurrentAnd<T>(this IMutableDependencyResolver resolver, string? contract = null)
        {
            // Returning the resolver lets this sit inside a chain of the *And calls, for example
            // UnregisterCurrentAnd<T>() followed by RegisterLazySingletonAnd<T>(...) to swap an
            // implementation.
            resolver.UnregisterCurrent<T>(contract);
            return resolver;
        }
        internal static IMutableDependencyResolver RegisterVisualProviders(this IMutableDependencyResolver resolver)
        {
            // Keys are provider types, so each appears once, and each value builds a new provider
            // every time it is invoked.
            var registrations = new Dictionary<Type, Func<IVisualProvider>>()
            {
                { typeof(CompositeWebProvider), () => new CompositeWebProvider() },
                { typeof(SmartWebProvider), () => new SmartWebProvider() },
                { typeof(LinuxVisualProvider), () =>
                    {
                        // The check runs when the factory is invoked, not at registration, so on
                        // other platforms the entry is still registered and calling it throws
                        // PlatformNotSupportedException.
                        if(!OperatingSystem.IsLinux())
                        {
                            throw new PlatformNotSupportedException();
                        }
                        return new LinuxVisualProvider();
                    }
                }
            };

            // Three entries produce six registrations: each provider factory plus a factory for
            // its Citrix wrapper.
            foreach (var (type, creator) in registrations)
            {
                // Closes the open generic over the provider type, so SmartWebProvider yields
                // CitrixVisualProvider<SmartWebProvider>.
                var remoteProviderType = typeof(CitrixVisualProvider<>).MakeGenericType(type);
                // Declared inside the loop, so each lambda captures its own type.
                // Activator.CreateInstance needs a public parameterless constructor and fails only
                // when the factory is called.
                var remoteProviderCreator = () => (IVisualProvider)Activator.CreateInstance(remoteProviderType)!;

                //Studio only registers by type when dependency injection is being used
                //Register constant with current resolver instead
                resolver.RegisterConstant<Func<IVisualProvider>>(creator, type.FullName);
                // The contract is the type's FullName, which for the closed generic includes the
                // arity marker and the bracketed, assembly-qualified provider type, so a lookup
                // must build the contract the same way.
                resolver.RegisterConstant<Func<IVisualProvider>>(remoteProviderCreator, remoteProviderType.FullName);
            }
            return resolver;
        }
        internal static IMutableDependencyResolver RegisterNotificationManager(this IMutableDependencyResolver resolver)
        {
            return resolver.RegisterLazySingletonAnd<IStudioNotificationManager>(() => new StudioNotificationManager());
        }
        internal static IMutableDependencyResolver RegisterNotificationHandlerContainer(this IMutableDependencyResolver resolver)
        {
            return resolver.RegisterLazySingletonAnd<IStudioNotificationHandlerContainer>(() =>
            {
                var container = new StudioNotificationHandlerContainer();
                // The handler is added inside the factory, so it is created only when the
                // container is first resolved.
                container.AddHandler(new InvalidLisenceNotificationHandler());
                return container;
            });
        }
        internal static IMutableDependencyResolver RegisterSolutionGenerator(this IMutableDependencyResolver resolver)
        {
            return resolver.RegisterLazySingletonAnd<ISolutionGenerator>(() => new SolutionGenerator());
        }
        internal static IMutableDependencyResolver RegisterLayoutSerializer(this IMutableDependencyResolver resolver)
        {
            return resolver.RegisterLazySingletonAnd<ILayoutSerializer>(() => new LayoutSerializer());
        }
        /// <summary>
        /// Register services using SplatRegistrations, allows for classes that use the Dependency Injection source generators,
        /// and builds out the full registration when the resolver encounters the type
        /// </summary>
        internal static IMutableDependencyResolver SplatRegistrationsServices(this IMutableDependencyResolver resolver)
        {
            // These calls pass only type pairs and touch no resolver; the factories for the same
            // eighteen pairs are created by SplatRegistrations.SetupIOC, which
            // BuildsSplatRegistrations invokes.
            SplatRegistrations.RegisterLazySingleton<IHttpClientService, HttpClientService>();
            SplatRegistrations.RegisterLazySingleton<INugetIconService, NugetIconService>();
            SplatRegistrations.RegisterLazySingleton<INugetService, NugetOrgService>();
            SplatRegistrations.RegisterLazySingleton<INuGetFrameworkProvider, NuGetFrameworkProvider>();
            SplatRegistrations.RegisterLazySingleton<INuGetSettingsManager, NuGetSettingsManager>();
            SplatRegistrations.RegisterLazySingleton<IRobotizationNuGetProjectFactory, RobotizationNuGetProjectFactory>();
            SplatRegistrations.RegisterLazySingleton<IRpaPackageManager, RpaPackageManager>();
            SplatRegistrations.RegisterLazySingleton<IGlobalCacheService, GlobalCacheService>();
            SplatRegistrations.RegisterLazySingleton<IRuntimeInformationProvider, SystemRuntimeInformationProvider>();
            SplatRegistrations.RegisterLazySingleton<IRuntimeIdentifierHelper, RuntimeIdentifierHelper>();
            SplatRegistrations.RegisterLazySingleton<ILocalDependencyService, LocalDependencyService>();
            SplatRegistrations.RegisterLazySingleton<IAssemblyLoadContextService, AssemblyLoadContextService>();
            SplatRegistrations.RegisterLazySingleton<IJsonRpcConnector, JsonRpcConnector>();
            SplatRegistrations.RegisterLazySingleton<IRecorderActionToStepConverter, GlobalRecorderActionToStepConverter>();
            SplatRegistrations.RegisterLazySingleton<IRecorderApp, LocalRecorderApp>();
            SplatRegistrations.RegisterLazySingleton<IRecorderApplicationOptionsSerializer, RecorderApplicationOptionsJsonSerializer>();
            SplatRegistrations.RegisterLazySingleton<IEventService, EventService>();
            SplatRegistrations.RegisterLazySingleton<ILocalDependencyStore, MetadataLocalDependencyStore>();

            // TimeProvider.System and the two Instance values are shared objects, and the lazy
            // registration only defers reading them until the first resolve.
            resolver =
                resolver
                    .RegisterLazySingletonAnd<TimeProvider>(() => TimeProvider.System)
                    .RegisterLazySingletonAnd<IEnvironmentVariableProvider>(() => SystemEnvironmentVariableProvider.Instance)
                    .RegisterLazySingletonAnd<IEnvironmentProvider>(() => SystemEnvironmentProvider.Instance)
                ;

            return resolver;
        }
        /// <summary>
        /// Explicitly setup Splat registrations for dependency injection
        /// </summary>
        internal static IMutableDependencyResolver BuildsSplatRegistrations(this IMutableDependencyResolver resolver)
        {
            // SetupIOC() registers into Splat's global locator, not into the resolver argument,
            // which is returned only to keep the chain going.
            SplatRegistrations.SetupIOC();
            return resolver;
        }
        internal static IMutableDependencyResolver RegisterClipboardListener(this IMutableDependencyResolver resolver)
        {
            // On other platforms nothing is registered and the resolver is returned unchanged.
            if(OperatingSystem.IsLinux())
            {
                return resolver.RegisterLazySingletonAnd<IClipboardListener>(() => new ReplacementClipboardListener());
            }
            return resolver;
        }
    }
}
