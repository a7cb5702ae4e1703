/*
 * Services must be set from ConfigureServices before the framework completes initialization;
 * OnFrameworkInitializationCompleted then uses CreateMainWindow to pick the mode's window and view
 * model. ConfigureServices sets the UI culture from the options, registers the desktop and browser
 * services in Splat, and builds the Microsoft DI container for the run mode. The two containers
 * depend on each other: the DI container takes the hook listener from Splat, and Splat resolves
 * windows and views from the DI container.
 */
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

using BR.Core;

using Desktop.Core.Extensions;
using Desktop.Core.Input;
using Desktop.InputHooks;

using EVVIVIO.Recorder.CommandLine;
using EVVIVIO.Recorder.Desktop.Extensions;
using EVVIVIO.Recorder.Desktop.Views.Picker;
using EVVIVIO.Recorder.Desktop.Views.Recorder;
using EVVIVIO.Recorder.Desktop.Views.Scraper;
using EVVIVIO.Recorder.Extensions;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc;

using Evvivio.Common.Extensions;

using EvvivioRpa.Helpers.Pipes.Services;

using Highlighter.Avalonia;

using Images.Core.Extensions;

using Microsoft.Extensions.DependencyInjection;

using ReactiveUI;

using Splat;

namespace EVVIVIO.Recorder.Desktop;

public partial class App : Application
{
    /// <summary>The Recorder's services, made by <see cref="ConfigureServices"/> before the app starts.</summary>
    internal static IServiceProvider? Services { get; set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Without a classic desktop lifetime, or with Services still null, no main window is set.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && Services != null)
        {
            desktop.MainWindow = CreateMainWindow(Services);
            // The highlighter's frame is only hidden, so it does not keep the Recorder running.
            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The services of the mode that the options name, with the JSON-RPC proxy of that mode on the
    /// stream of <paramref name="streamFactory"/>, and the options' culture applied. Throws
    /// <see cref="System.Text.Json.JsonException"/> for options that can't be read.
    /// </summary>
    internal static ServiceProvider ConfigureServices(RunOptions runOptions, IRpcStreamFactory streamFactory)
    {
        // A throwaway container reads the options first, so the culture is set before any other
        // service is built.
        var options = new ServiceCollection()
            .AddRecorderApplicationOptions(runOptions)
            .BuildServiceProvider()
            .GetRequiredService<IRecorderApplicationOptions>();
        // The default covers threads started later and the second line covers the current thread,
        // so resources read from here on use the options' culture on any thread.
        CultureInfo.DefaultThreadCurrentUICulture = options.UiCultureOverride;
        CultureInfo.CurrentUICulture = options.UiCultureOverride;

        // The desktop and browser services that the pickers and their elements take from Splat; a
        // host that registered its own keeps them.
        var splat = Locator.CurrentMutable;
        RegisterIfMissing(splat, resolver => resolver.RegisterHookEventListener(), typeof(IHookEventListener));
        RegisterIfMissing(splat, resolver => resolver.RegisterXdo(), typeof(XdoLib.IXdoFactory));
        RegisterIfMissing(splat, resolver => resolver.RegisterVirtualScreen(), typeof(Images.Core.IVirtualScreen));
        RegisterIfMissing(splat, resolver => resolver.RegisterMouseEmulator(), typeof(global::Desktop.Core.Mouse.IMouseEmulator));
        RegisterIfMissing(splat, resolver => resolver.RegisterLazySingleton<IHighliter>(() => new ElementHighlighter()), typeof(IHighliter));
        RegisterIfMissing(splat, resolver => resolver.RegisterLazySingleton<IWebHostMessageService>(() => new WebHostMessageSocketService()), typeof(IWebHostMessageService));

        var services = new ServiceCollection();
        services.AddSingleton(options);
        services.AddRecorderApplicationOptions(runOptions)
            .AddWebActionListener()
            .AddLinuxDesktopElementPicker()
            .AddWebBrowserElementPicker();
        services.AddSingleton(streamFactory);
        services.AddSingleton<IJsonRpcConnector, JsonRpcConnector>();
        // The hook listener is resolved from Splat on first use, so the Splat registration above
        // must exist before the provider is used.
        services.AddSingleton(_ => Locator.Current.GetRequiredService<IHookEventListener>());
        services.AddAbstractFactory<PickerViewModel>();
        // Each mode adds its JSON-RPC proxy and its view models. Other modes' services are left
        // out and cannot be resolved in this run, and a mode outside the three cases adds neither.
        switch (options.StartupAppMode)
        {
            case AppRunMode.Recorder:
                // The proxy is created on first resolution, which attaches it to the stream from
                // the stream factory at that moment.
                services.AddSingleton(AttachRpcServer<IRecorderRpcServer>);
                services.AddSingleton<RecorderViewModel>();
                // The delegate builds one RecorderActionViewModel per call, passing the action and
                // owner to its constructor and taking its other dependencies from the provider.
                services.AddSingleton<RecorderActionViewModel.Factory>(provider =>
                    (action, owner) => ActivatorUtilities.CreateInstance<RecorderActionViewModel>(provider, action, owner));
                break;
            case AppRunMode.Picker:
                services.AddSingleton(AttachRpcServer<IPickerRpcServer>);
                break;
            case AppRunMode.Scraper:
                services.AddSingleton(AttachRpcServer<IScraperRpcServer>);
                services.AddSingleton<ScraperViewModel>();
                services.AddSingleton<EmptyViewModel>();
                services.AddSingleton<ScrapingResultViewModel>();
                services.AddAbstractFactory<SelectionViewModel>();
                break;
        }

        // Windows and views are transient, so each resolution, through DI or Splat, gets a new
        // instance.
        services.AddTransient<RecorderWindow>();
        services.AddTransient<ScraperWindow>();
        services.AddTransient<PickerWindow>();
        services.AddTransient<SelectionWindow>();
        services.AddTransient<ErrorMessageWindow>();
        services.AddTransient<IViewFor<RecorderActionViewModel>, RecorderActionView>();
        services.AddTransient<IViewFor<ColumnSettingsViewModel>, ColumnSettingsView>();
        services.AddTransient<IViewFor<ElementInformationViewModel>, Views.Picker.ElementInformationView>();

        // ValidateOnBuild checks every registration's dependencies when the provider is built, so
        // a missing service fails here and not when a window first opens.
        var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });

        // The views take their windows and the views of view models from Splat: these come from the
        // Recorder's services.
        foreach (var type in new[]
                 {
                     typeof(PickerWindow), typeof(SelectionWindow), typeof(ErrorMessageWindow),
                     typeof(IViewFor<RecorderActionViewModel>), typeof(IViewFor<ColumnSettingsViewModel>),
                     typeof(IViewFor<ElementInformationViewModel>)
                 })
        {
            // Each lambda captures its own loop variable, so each Splat registration resolves its
            // own type, and transience gives Splat a new instance every time.
            splat.Register(() => provider.GetRequiredService(type), type);
        }

        return provider;
    }

    /// <summary>The window of the mode the options name, with its view model.</summary>
    internal static Window CreateMainWindow(IServiceProvider services)
    {
        // Any mode other than Picker or Scraper gets the Recorder window.
        return services.GetRequiredService<IRecorderApplicationOptions>().StartupAppMode switch
        {
            AppRunMode.Picker => WithViewModel(services.GetRequiredService<PickerWindow>(), services.GetRequiredService<IAbstractFactory<PickerViewModel>>().Create()),
            AppRunMode.Scraper => WithViewModel(services.GetRequiredService<ScraperWindow>(), services.GetRequiredService<ScraperViewModel>()),
            _ => WithViewModel(services.GetRequiredService<RecorderWindow>(), services.GetRequiredService<RecorderViewModel>())
        };
    }

    private static Window WithViewModel<TViewModel>(Window window, TViewModel viewModel)
        where TViewModel : class
    {
        ((IViewFor<TViewModel>)window).ViewModel = viewModel;
        return window;
    }

    private static T AttachRpcServer<T>(IServiceProvider provider)
        where T : class, IDisposable
    {
        // Calls GetRpcStream each time it runs; as a singleton factory it runs once per provider.
        return provider.GetRequiredService<IJsonRpcConnector>().Attach<T>(provider.GetRequiredService<IRpcStreamFactory>().GetRpcStream());
    }

    private static void RegisterIfMissing(IMutableDependencyResolver resolver, Action<IMutableDependencyResolver> register, Type serviceType)
    {
        if (!resolver.HasRegistration(serviceType))
        {
            register(resolver);
        }
    }
}
