/*
 * Sets up the desktop application: it loads the XAML, configures logging, registers services in
 * both Splat's locator and a Microsoft DI container, and then binds every ReactiveUI interaction
 * the view models raise to a concrete UI action. Most handlers turn a message-box task into an
 * observable that runs on the Avalonia main-thread scheduler, maps the result, and hands it back
 * through SetOutput so the awaiting view model resumes. Clipboard handlers read the clipboard
 * through the Clipboard property, which is null until a main window exists. Avalonia calls
 * Initialize before OnFrameworkInitializationCompleted, so the container is built before the main
 * view model is resolved from it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using BR.Core;
using BR.Core.ScriptEnvironment;
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.Engine.Helper;
using BR.Extensions;
using BR.Master;
using BR.Master.Projects;
using BR.Migrations.Concrete;
using BR.Migrations.Core;
using BR.NuGet;
using Core.DI;
using Desktop.Core.Extensions;
using Desktop.InputHooks;
using GPT.Core;
using Highlighter.Avalonia;
using Images.Core.Extensions;
using Interactive.Avalonia;
using KeyboardLayouts;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Enums;
using Evvivio.Activities.Metadata;
using Evvivio.Registrations;
using EvvivioRpa.Assemblies;
using EvvivioRpa.Helpers.Extensions;
using EvvivioRpa.Helpers.Pipes.Services;
using EvvivioRpa.Nuget;
using ReactiveUI;
using Splat;
using Studio.Assistive;
using Studio.Assistive.TrashBin;
using Studio.Extensions;
using Studio.GPT;
using Studio.GPT.JsonProvider;
using Studio.GPT.Serializer;
using Studio.Helpers;
using Studio.Interactions;
using Studio.Localization;
using Studio.Logging;
using Studio.MasterServer;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels;
using Studio.Views;
using UI.Interfaces;
using DataFormats = Studio.Project.Helpers.DataFormats;

namespace Studio;

/// <summary>
/// Avalonia application root; it holds the DI container and answers the app-wide interactions
/// defined in SystemInteractions, MessageInteractions and DialogInteractions.
/// </summary>
public class App : Application
{
    /// <summary>
    /// Preferred clipboard; when it is null the Clipboard property uses the main window's clipboard
    /// instead.
    /// </summary>
    private IClipboard? _clipboard;
    /// <summary>
    /// Root DI container, built once in Initialize and later used to resolve MainViewModel.
    /// </summary>
    private IServiceProvider? _serviceProvider;

    /// <summary>
    /// Lets the compiler treat _serviceProvider as non-null after Initialize, so
    /// OnFrameworkInitializationCompleted can use it without a null check.
    /// </summary>
    [MemberNotNull(nameof(_serviceProvider))]
    public override void Initialize()
    {
        // Loads the App's XAML (styles and resources) before anything reads themes or creates
        // windows.
        AvaloniaXamlLoader.Load(this);
        // Null when the assembly has no informational version attribute.
        AssemblyFileVersion = GetType().Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        StudioLoggingConfigurator.Configure();
        var services = new ServiceCollection();
        services.UseEvvivioStudioMicrosoftDependencyResolver();

        // Splat registrations; the last call maps the views in this assembly to their view models
        // so ReactiveUI can find a view for each view model.
        Locator.CurrentMutable
            .RegisterVisualProviders()
            .RegisterFingerprint()
            .RegisterFileSystem()
            .RegisterValidateLicense()
            .RegisterCoder()
            .RegisterPackagesConfigFactory()
            .RegisterScriptVisualStateManager()
            .RegisterStudioPlatformOptions()
            .RegisterNotificationManager()
            .RegisterNotificationHandlerContainer()
            .RegisterProcessFunctions()
            .RegisterSolutionGenerator()
            .RegisterLayoutSerializer()
            .RegisterHookEventListener()
            .RegisterXdo()
            .RegisterBlockInputProvider()
            .RegisterKeyboardEmulator()
            .RegisterMouseEmulator()
            .RegisterVirtualScreen()
            .RegisterImageMatcher()
            .RegisterInteractiveAvalonia()
            .SplatRegistrationsServices()
            .BuildsSplatRegistrations()
            .RegisterClipboardListener()
            .RegisterViewsForViewModels(typeof(App).Assembly);

        // Limits ReactiveUI's platform registrations to the Avalonia set.
        PlatformRegistrationManager.SetRegistrationNamespaces(RegistrationNamespace.Avalonia);

        // Must be set before any handler below subscribes with
        // SubscribeOn(RxApp.MainThreadScheduler), so that message boxes and dialogs run on the UI
        // thread.
        RxApp.MainThreadScheduler = AvaloniaScheduler.Instance;

        // All registrations go in before the build; nothing can be added to the collection
        // afterwards.
        ConfigureServices(services);

        // ValidateOnBuild makes the build throw at startup when a registered service cannot be
        // constructed, rather than on first use.
        _serviceProvider = services.BuildServiceProvider(new ServiceProviderOptions
        {
            ValidateOnBuild = true,
        });

        _serviceProvider.UseEvvivioStudioMicrosoftDependencyResolver();

        var settings = _serviceProvider.GetRequiredService<IApplicationSettings>();
        // The Language enum value is cast to an int and used as a Windows culture identifier
        // (LCID) to choose the UI resource culture.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo((int)settings.Language);
        SetAppTheme(settings.AppTheme);

        // Copies text when a clipboard exists; output is set either way so the caller's await
        // always completes.
        SystemInteractions.CopyText.RegisterHandler(async interaction =>
        {
            var clipboard = Clipboard;

            if (clipboard is not null)
            {
                await clipboard.SetTextAsync(interaction.Input);
            }

            interaction.SetOutput(Unit.Default);
        });

        // False when there is no clipboard or when the clipboard has no data for the requested
        // format.
        SystemInteractions.ClipboardContainsData.RegisterHandler(async interaction =>
        {
            var clipboard = Clipboard;
            var result = clipboard is not null
                         && await clipboard.GetDataAsync(interaction.Input) is not null;

            interaction.SetOutput(result);
        });

        SystemInteractions.GetClipboardData.RegisterHandler(async interaction =>
        {
            var clipboard = Clipboard;

            object? data = clipboard is not null
                ? await clipboard.GetDataAsync(interaction.Input)
                : null;

            // XML formats can arrive as raw UTF-16 bytes; decoding turns them into a string and
            // TrimEnd removes trailing NUL padding, e.g. bytes 41 00 00 00 decode to "A\0" and
            // then to "A".
            if (DataFormats.XmlDataFormats.Contains(interaction.Input)
                && data is byte[] bytes)
            {
                data = Encoding.Unicode.GetString(bytes).TrimEnd('\0');
            }

            interaction.SetOutput(data);
        });

        // Yields null when there is no clipboard yet, so callers must handle a null text.
        SystemInteractions.GetClipboardText.RegisterHandler(async interaction =>
        {
            var clipboard = Clipboard;
            string? data = clipboard is not null
                ? await clipboard.GetTextAsync()
                : null;

            interaction.SetOutput(data);
        });

        // Wraps the single (format, data) pair in a new DataObject, so the clipboard ends up
        // holding only that one format.
        SystemInteractions.SetClipboardData.RegisterHandler(async interaction =>
        {
            var clipboard = Clipboard;

            if (clipboard is not null)
            {
                var (type, data) = interaction.Input;
                var dataObject = new DataObject();
                dataObject.Set(type, data);
                await clipboard.SetDataObjectAsync(dataObject);
            }

            interaction.SetOutput(Unit.Default);
        });

        // Starts a second copy of this program with the interaction's input as its single
        // argument; OnFrameworkInitializationCompleted in the new process opens each argument as a
        // file.
        SystemInteractions.OpenInNewStudioWindow.RegisterHandler(
            interaction =>
            {
                // Location points to the managed assembly, so the launcher path is derived from
                // it: on Windows "X.dll" becomes "X.exe", on Linux "X.dll" becomes "X".
                var path = typeof(App).Assembly.Location;

                if (PlatformHelper.IsWindows)
                {
                    path = Path.ChangeExtension(path, "exe");
                }
                else if (PlatformHelper.IsLinux)
                {
                    path = Path.ChangeExtension(path, null);
                }
                else
                {
                    // Platforms other than Windows and Linux are not handled and throw here.
                    throw new NotImplementedException($"Can't open new {Title} instance on this platform ({PlatformHelper.CurrentPlatform}).");
                }

                Process.Start(
                    new ProcessStartInfo
                    {
                        FileName = path,
                        ArgumentList = { interaction.Input },
                    });

                interaction.SetOutput(Unit.Default);
            });

        // Pattern shared by the message handlers below: the message-box task becomes an
        // observable, SubscribeOn moves the subscription to the UI scheduler, Select maps the
        // button result, and Do passes it to SetOutput. MainWindow! assumes the main window exists
        // when the interaction is raised.
        MessageInteractions.Information.RegisterHandler<Unit>(
            interaction => MessageBoxes.ShowAsync(MainWindow!, interaction.Input, buttonEnum: ButtonEnum.Ok)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(_ => Unit.Default)
                                       .Do(interaction.SetOutput));

        // FileLoadException gets the script-file title and a body built from its own message; any
        // other exception gets the caption "Error" and the text GetFullMessage builds.
        MessageInteractions.Error.RegisterHandler(
            interaction =>
            {
                string message, caption;

                if (interaction.Input is FileLoadException)
                {
                    caption = Messages.MessageBox_OpenScriptFileException_Title;
                    message = string.Format(Messages.MessageBox_RuntimerException_BodyStart, interaction.Input.Message);
                }
                else
                {
                    caption = "Error";
                    message = interaction.Input.GetFullMessage();
                }

                return MessageBoxes.ShowErrorAsync(MainWindow!, message, caption)
                                   .ToObservable()
                                   .SubscribeOn(RxApp.MainThreadScheduler)
                                   .Select(_ => Unit.Default)
                                   .Do(interaction.SetOutput);
            });

        // Three-way answer: Yes gives true, No gives false, Cancel or a closed box (None) gives
        // null; any other result throws.
        MessageInteractions.Confirmation.RegisterHandler(
            interaction => MessageBoxes.ShowAsync(
                                           MainWindow!,
                                           interaction.Input,
                                           Messages.MessageBox_Confirmation_Caption,
                                           ButtonEnum.YesNoCancel)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(result =>
                                        {
                                            return result switch
                                            {
                                                ButtonResult.Yes => true,
                                                ButtonResult.No => false,
                                                ButtonResult.Cancel or ButtonResult.None => null as bool?,
                                                _ => throw new ArgumentOutOfRangeException(nameof(result))
                                            };
                                        })
                                       .Do(interaction.SetOutput));

        // Caption is the application title; the input is shown as the body text.
        MessageInteractions.UnhandledObservableError.RegisterHandler(
            interaction => MessageBoxes.ShowErrorAsync(MainWindow!, interaction.Input, Title)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(_ => Unit.Default)
                                       .Do(interaction.SetOutput));

        MessageInteractions.FileSaveError.RegisterHandler(
            interaction =>
            {
                // The format string receives only the exception's top-level message.
                var message = string.Format(Messages.MessageBox_FileSaveError_MessageFormat, interaction.Input.Message);

                return MessageBoxes
                       .ShowErrorAsync(MainWindow!, message, Messages.MessageBox_FileSaveError_Caption)
                       .ToObservable()
                       .SubscribeOn(RxApp.MainThreadScheduler)
                       .Select(_ => Unit.Default)
                       .Do(interaction.SetOutput);
            });

        MessageInteractions.MasterBackgroundConnectionError.RegisterHandler(interaction =>
         {
             // Cryptographic failures and I/O failures (IOException and its subclasses) get fixed
             // localized texts; any other exception shows its own message.
             var message = interaction.Input switch
             {
                 CryptographicException => Messages.MessageBox_MasterConnection_DecryptError,
                 IOException => Messages.MessageBox_MasterConnection_ReadError,
                 _ => interaction.Input.Message
             };
             return MessageBoxes
                    .ShowErrorAsync(MainWindow!, message!, Messages.MessageBox_MasterConnection_Title)
                    .ToObservable()
                    .SubscribeOn(RxApp.MainThreadScheduler)
                    .Select(_ => Unit.Default)
                    .Do(interaction.SetOutput);
         });

        MessageInteractions.MasterProjectUploadError.RegisterHandler(
            interaction =>
            {
                var ex = interaction.Input;
                // Reports the inner exception's message when there is one, one level deep only,
                // e.g. a wrapper around a timeout shows the timeout's text.
                var message = string.Format(Messages.MessageBox_MasterUpload_ErrorMessageFormat, (ex.InnerException ?? ex).Message);

                return MessageBoxes
                       .ShowErrorAsync(MainWindow!, message, Messages.MessageBox_MasterUpload_ErrorTitle)
                       .ToObservable()
                       .SubscribeOn(RxApp.MainThreadScheduler)
                       .Select(_ => Unit.Default)
                       .Do(interaction.SetOutput);
            });

        MessageInteractions.MasterProjectGetInfoError.RegisterHandler(
            interaction =>
            {
                var ex = interaction.Input;
                // Same inner-exception rule as the upload error, and it reuses the upload error
                // title.
                var message = string.Format(Messages.MessageBox_MasterGetProjectInfo_ErrorMessageFormat, (ex.InnerException ?? ex).Message);

                return MessageBoxes
                       .ShowErrorAsync(MainWindow!, message, Messages.MessageBox_MasterUpload_ErrorTitle)
                       .ToObservable()
                       .SubscribeOn(RxApp.MainThreadScheduler)
                       .Select(_ => Unit.Default)
                       .Do(interaction.SetOutput);
            });

        MessageInteractions.CompetitiveLicenseError.RegisterHandler(
            interaction =>
            {
                string message;
                var license = interaction.Input;

                // Checks the local license file: when it is active the user is pointed to the
                // local license, otherwise to demo mode.
                if (BR.Engine.Validate.ValidateLicenseByPath().Status == QLicense.LicenseStatus.Active)
                {
                    message = Messages.MessageBox_NoCompetitiveLicense_UseLocal;
                }
                else
                {
                    message = Messages.MessageBox_NoCompetitiveLicense_UseDemo;
                }

                // The license's own message comes first, separated by one space, e.g. "Limit
                // reached." plus the local-license hint; the box has an empty caption.
                message = license.Message + ' ' + message;

                return MessageBoxes
                       .ShowErrorAsync(MainWindow!, message, string.Empty)
                       .ToObservable()
                       .SubscribeOn(RxApp.MainThreadScheduler)
                       .Select(_ => Unit.Default)
                       .Do(interaction.SetOutput);
            });

        // Fixed text asking whether to save before closing; the mapping matches Confirmation, so
        // null means the user cancelled.
        MessageInteractions.ConfirmSaveProjectChanges.RegisterHandler(
            interaction => MessageBoxes.ShowAsync(
                                           MainWindow!,
                                           Messages.MessageBox_MainWindowClosing,
                                           UIElements.MessageBoxes_ConfirmAction,
                                           ButtonEnum.YesNoCancel)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(result =>
                                        {
                                            return result switch
                                            {
                                                ButtonResult.Yes => true,
                                                ButtonResult.No => false,
                                                ButtonResult.Cancel or ButtonResult.None => null as bool?,
                                                _ => throw new ArgumentOutOfRangeException(nameof(result))
                                            };
                                        })
                                       .Do(interaction.SetOutput));

        // Unlike the handlers above, every result other than Yes or No, including None and Cancel,
        // maps to null instead of throwing.
        MessageInteractions.ConfirmOpeningTemporaryFile.RegisterHandler(
            interaction => MessageBoxes.ShowAsync(
                                           MainWindow!,
                                           string.Format(Messages.MessageBox_TempFilesExists, interaction.Input),
                                           UIElements.MessageBoxes_ConfirmAction,
                                           ButtonEnum.YesNoCancel)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(result => result switch
                                                     {
                                                         ButtonResult.Yes => true,
                                                         ButtonResult.No => false,
                                                         _ => null as bool?,
                                                     })
                                       .Do(interaction.SetOutput));

        // File names are joined by a comma and a newline, e.g. ["a","b"] becomes "a,\nb", and then
        // put into the same format as the single-file case.
        MessageInteractions.ConfirmOpeningTemporaryFiles.RegisterHandler(
            interaction => MessageBoxes.ShowAsync(
                                           MainWindow!,
                                           string.Format(
                                               Messages.MessageBox_TempFilesExists,
                                               string.Join(string.Concat(",", Environment.NewLine), interaction.Input)),
                                           UIElements.MessageBoxes_ConfirmAction,
                                           ButtonEnum.YesNoCancel)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(result => result switch
                                                     {
                                                         ButtonResult.Yes => true,
                                                         ButtonResult.No => false,
                                                         _ => null as bool?,
                                                     })
                                       .Do(interaction.SetOutput));

        // Two buttons only: Yes is true, No is false, and closing the box gives null; the caller
        // supplies both the message and the second string argument.
        MessageInteractions.ConfirmAction.RegisterHandler(
            interaction => MessageBoxes.ShowAsync(
                                           MainWindow!,
                                           interaction.Input.message,
                                           interaction.Input.buttonText,
                                           ButtonEnum.YesNo)
                                       .ToObservable()
                                       .SubscribeOn(RxApp.MainThreadScheduler)
                                       .Select(result => result switch
                                                     {
                                                         ButtonResult.Yes => true,
                                                         ButtonResult.No => false,
                                                         _ => null as bool?,
                                                     })
                                       .Do(interaction.SetOutput));

        // Resolves the dialog by the Type in the input from Splat and shows it modally over the
        // main window. ShowDialog's task is not awaited, so the output is set as soon as the
        // dialog opens, not when it closes. If the service is not a Window or there is no main
        // window, nothing is shown but the output is still set.
        DialogInteractions.ShowDialogInteraction.RegisterHandler(
            interaction => Observable
                           .Start(
                               () =>
                               {
                                   if (Locator.Current.GetService(interaction.Input) is Window dialog && MainWindow is not null)
                                   {
                                       dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                       dialog.ShowInTaskbar = false;
                                       dialog.ShowDialog(MainWindow);
                                   }

                                   interaction.SetOutput(Unit.Default);
                               },
                               RxApp.MainThreadScheduler));

        // Waits for the activation window to close and returns its bool result; without a main
        // window the dialog is never shown and the result is false.
        DialogInteractions.ShowActivationDialog.RegisterHandler(
            interaction => Observable
                           .FromAsync(
                               async () =>
                               {
                                   var response = false;
                                   var dialog = new ActivationWindow { ViewModel = interaction.Input };

                                   if (MainWindow is not null)
                                   {
                                       response = await dialog.ShowDialog<bool>(MainWindow);
                                   }

                                   interaction.SetOutput(response);
                               })
                           .SubscribeOn(RxApp.MainThreadScheduler));

        // Optional service; when it is registered, its resolver is attached so that assembly loads
        // the runtime cannot satisfy fall back to it.
        var dll = Locator.Current.GetService<IAssemblyLoadContextService>();

        if (dll is not null)
        {
            AppDomain.CurrentDomain.AssemblyResolve += dll.AssemblyResolver;
        }

        // The Linux replacement clipboard (Helpers/ReplacementClipboard.cs) is not set: it
        // implements IClipboard, which Avalonia 11.3 does not let user code implement, so the
        // main window's own clipboard serves on Linux too.
    }

    /// <summary>
    /// Null until the desktop lifetime has a main window, which is why every clipboard handler
    /// checks for null.
    /// </summary>
    private IClipboard? Clipboard => _clipboard ?? MainWindow?.Clipboard;

    /// <summary>
    /// Used as a caption for unhandled-error boxes and in the unsupported-platform message.
    /// </summary>
    public static string Title { get; } = "EVVIVIO Studio";

    /// <summary>
    /// Called by Avalonia after Initialize, so _serviceProvider is already built. Creates the main
    /// window from the container's MainViewModel and then opens the startup files.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainViewModel = _serviceProvider.GetRequiredService<MainViewModel>();
            desktop.MainWindow = new MainWindow
            {
                ViewModel = mainViewModel,
            };

            // The files the Studio is started with, such as the one a new Studio window is opened on.
            foreach (var path in desktop.Args ?? Array.Empty<string>())
            {
                // Each open is started and its task discarded, so startup does not wait for files
                // to load and later files do not wait for earlier ones.
                _ = mainViewModel.ProjectScreen.OpenFileAsync(path);
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Filled once in Initialize from the assembly's informational version attribute.
    /// </summary>
    public static string? AssemblyFileVersion { get; private set; }

    /// <summary>
    /// Maps the setting to Avalonia's theme variant for the whole application; any value other than
    /// Light or Dark throws. Requires Application.Current to exist.
    /// </summary>
    public static void SetAppTheme(AppTheme value)
    {
        Current!.RequestedThemeVariant = value switch
        {
            AppTheme.Light => ThemeVariant.Light,
            AppTheme.Dark => ThemeVariant.Dark,
            _ => throw new ArgumentOutOfRangeException(nameof(value))
        };
    }

    /// <summary>
    /// Container registrations. Resolution is lazy, so the order of the calls in the chain does not
    /// matter to the container.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddNativeLibraryManager()
                .AddNativeLibrarySearcher()
                .AddLocalDependencyConfig()
                .AddPackagesConfigLocal()
                .AddLocalDependencyFolderFactory()
                .AddSingleton(_ =>
                 {
                     // TryLoad's return value is ignored; whatever settings object it produces
                     // becomes the single instance.
                     ApplicationSettings.TryLoad(out var settings);
                     return settings;
                 })
                .AddSingleton<IApplicationSettings>(p => p.GetRequiredService<ApplicationSettings>())
                .AddSingleton<IUiSettings>(p => p.GetRequiredService<ApplicationSettings>())
                .AddSingleton<IDebugHighliteInfo>(p => p.GetRequiredService<ApplicationSettings>())
                .AddSingleton<IMasterConnection>(p => p.GetRequiredService<UserConnection>())
                .AddSingleton<IMasterProjects>(p => p.GetRequiredService<UserConnection>())
                .AddSingleton<ScriptVariantEnvironment>()
                .AddSingleton<IRunModeGetter>(p => p.GetRequiredService<ScriptVariantEnvironment>())
                .AddSingleton<IRunModeSetter>(p => p.GetRequiredService<ScriptVariantEnvironment>())
                .AddSingleton<IGptEngineProvider>(_ => GptEngineConfigurator.Instance)
                .AddSingleton<ILocalDependencyStore, MetadataLocalDependencyStore>()
                .AddSingleton<IKeyboardLayoutsWorker>(_ =>
                 {
                     if (OperatingSystem.IsWindows())
                     {
                         return new WindowsKeyboardLayoutsWorker();
                     }

                     if (OperatingSystem.IsLinux())
                     {
                         return new LinuxKeyboardLayoutsWorker();
                     }

                     return new EmptyKeyboardLayoutsWorker();
                 })
                .AddSingleton<IHighliter, ElementHighlighter>()
                .AddSingleton<INuGetFrameworkProvider, NuGetFrameworkProvider>()
                .AddSingleton<ITrashBinService>(
                    _ =>
                    {
                        if (OperatingSystem.IsWindows())
                        {
                            return new WindowsTrashBinService();
                        }

                        if (OperatingSystem.IsLinux())
                        {
                            return new LinuxTrashBinService();
                        }

                        return new EmptyTrashBinService();
                    })
                .AddSingleton<IScriptTemplateManager, ScriptTemplateManager>()
                .AddSingleton<IProjectTemplateManager, ProjectTemplateManager>()
                .AddSingleton<IMigrator, Migrator>()
                .AddSingleton<IMigration, Version3AggregatedMigration>()
                .AddSingleton<IPackagesConfigFactory, PackagesConfigFactory>()
                .AddSingleton<IMigrationBackupper, MigrationBackupper>()
                .AddSingleton<UserConnection>()
                .AddSingleton<IActivityLoader, ActivityLoader>()
                .AddSingleton<ILoadNugetErrorService, LoadNugetErrorService>()
                .AddSingleton<IWebHostMessageService, WebHostMessageSocketService>()
                .AddSingleton<IRoslynPadHostProvider, EmptyRoslynPadHostProvider>()
                .AddSingleton<IGptSerializer, GptSerializer>()
                .AddSingleton<IGptJsonProvider, GptJsonProvider>()
                .AddViewModels()
                .AddSingleton<IActivationForViewFetcher, AvaloniaActivationForViewFetcher>()
                .AddSingleton<IPropertyBindingHook, AutoDataTemplateBindingHook>();
    }

    /// <summary>
    /// Null when the app does not run under the classic desktop lifetime or before
    /// OnFrameworkInitializationCompleted sets the window.
    /// </summary>
    private Window? MainWindow => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
}
