using BR.Core;
using BR.Dependencies.Services;
using BR.Dependencies;
using BR.Master;
using BR.Migrations.Core;
using BR.NuGet;
using Highlighter.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Evvivio.Activities.Metadata;
using Evvivio.SystemInformation.Abstractions;
using EvvivioRpa.Assemblies;
using EvvivioRpa.Helpers.Pipes.Services;
using EvvivioRpa.Nuget;
using Robot.Core;
using Runner.Core.Contacts;
using Runner.Core.History.Files;
using Runner.Core.Migrations;
using Runner.Core.Migrations.ContactParameters;
using Runner.Core.Models.Connections;
using Runner.Core.Models.Messages;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Settings;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Controls;
using Runner.Core.ViewModels.Parameters;
using Runner.Views;
using System.IO.Abstractions;

namespace Runner
{
    /// <summary>
    /// Registers the runner's windows, view models and services in the dependency injection
    /// container; it is called once, while the application is being set up.
    /// </summary>
    public static class DiExtensions
    {
        /// <summary>
        /// Every service is a singleton except the two control view models at the end, so each
        /// resolve returns the same shared instance for the life of the application.
        /// </summary>
        public static void ConfigureServices(this IServiceCollection services)
        {
            //register all uicomponents
            services.AddSingleton<MainWindow>();
            // MainWindow and its view model are singletons, so there is only ever one main window
            // and one view model to go with it.
            services.AddSingleton<MainWindowViewModel>();

            services.AddSingleton<IContactService, ContactService>(); //register ContactService
            services.AddSingleton<IHistoryService, HistoryInFiles>(); //register HistoryInFiles
            services.AddSingleton<IRobotExtended, RobotCoreExecutor>(); //register robotcore
            services.AddSingleton<ISettings, Core.Settings.Settings>(); //register Settings
            services.AddSingleton<IRobotLaunchService, RobotLaunchService>(); //register RobotLaunchService
            services.AddSingleton<ICommandExecutionService, CommandExecutionService>(); //register CommandExecutionService
            services.AddSingleton<IUnreadMessageService, UnreadMessageService>(); //register UnreadMessageService
            services.AddSingleton<IHttpClientService, HttpClientService>(); //register HttpClientService
            services.AddSingleton<IHyperlinkService, HyperlinkService>(); //register HyperlinkService
            services.AddSingleton<ILicenseService, LicenseService>(); //register LicenseService

            //register RunnerConnectionsService
            services.AddSingleton<IRunnerConnectionsService, RunnerConnectionsService>();
            //this needs to be here in order to get RunnerActivitiesConnection to be registered
            services.AddSingleton<IMasterConnection, RunnerActivitiesConnection>();
            services.AddSingleton<IParameterService, ParameterService>(); //register ParameterService
            services.AddSingleton<ISystemMessagesService, SystemMessagesService>(); //register SystemMessagesService
            services.AddSingleton<IAssemblyLoadContextService, AssemblyLoadContextService>(); //register AssemblyLoadContextService

            //register all external services used for sync data
            services.AddSingleton(typeof(ISyncDataProcessingService<>), typeof(SyncDataProcessingService<>));

            //NugetDependencies
            services.AddSingleton<IFileSystem, FileSystem>();
            // These registrations all serve package loading, and the store and package manager can
            // only be built while IFileSystem and the other providers here are also registered.
            services.AddSingleton<INuGetFrameworkProvider, NuGetFrameworkProvider>();
            services.AddSingleton<ILocalDependencyStore, MetadataLocalDependencyStore>();
            // Adds the folder factory through an extension method rather than a single
            // AddSingleton call.
            services.AddLocalDependencyFolderFactory();
            services.AddSingleton<IRuntimeInformationProvider, SystemRuntimeInformationProvider>();
            services.AddSingleton<IPackagesConfigFactory, PackagesConfigFactory>();
            services.AddSingleton<IRpaPackageManager, RpaPackageManager>();
            services.AddSingleton<ILoadNugetErrorService, LoadNugetErrorService>();

            //highlighter for screenshots
            services.AddSingleton<IHighliter, ElementHighlighter>();

            //migration of projects, which the view model and the robot manager take from Splat
            services.AddSingleton<IMigrator, Migrator>();
            services.AddSingleton<IMigrationBackupper, MigrationBackupper>();

            //the browser steps of the robots run here reach the browsers' extension through it
            services.AddSingleton<IWebHostMessageService, WebHostMessageSocketService>();

            //migration of contact parameters
            services
                .AddSingleton<IContactMigration, ContactParametersDeprecatedTypeStringMigration>()
                .AddSingleton<IContactMigrator, ContactMigrator>();

            //ViewModels for controls (not uicomponents)
            services.AddTransient<BaloonTextViewModel>();
            // Scoped: when resolved from the root provider with no scope open, it behaves like a
            // singleton.
            services.AddScoped<ParametersViewModel>();
        }
    }
}
