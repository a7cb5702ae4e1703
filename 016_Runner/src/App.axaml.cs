using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using System.Globalization;
using Runner.Core.Models.Settings;
using Runner.Core.Settings;
using System.Diagnostics;
using System.Reactive;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Runner.Core.ViewModels;
using Runner.Logging;
using Runner.Views;
using Splat;

namespace Runner;

/// <summary>
/// The Runner application: builds the services of <see cref="DiExtensions"/>, lets Splat's locator
/// reach them, and shows the main window.
/// </summary>
public partial class App : Application
{
    /// <summary>The provider built at start-up; tests read it to reach the services.</summary>
    internal static IServiceProvider? Services { get; private set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // A command or binding that fails goes to the log; by default ReactiveUI would rethrow it
        // on the UI thread and end the program.
        RxApp.DefaultExceptionHandler = Observer.Create<Exception>(exception =>
        {
            RunnerLogger.Error(exception.ToString());
            Trace.TraceError(exception.ToString());
        });

        var services = new ServiceCollection();
        services.ConfigureServices();
        var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
        Services = provider;

        RegisterInSplat(services, provider);
        ApplySettings(provider.GetRequiredService<ISettings>().ReadSettingsAsync().GetAwaiter().GetResult());

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindow = provider.GetRequiredService<MainWindow>();
            var viewModel = provider.GetRequiredService<MainWindowViewModel>();
            mainWindow.ViewModel = viewModel;
            mainWindow.DataContext = viewModel;
            desktop.MainWindow = mainWindow;
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Applies the settings the Runner shows in: the language of its texts and its theme (the
    /// settings hold the light one only).
    /// </summary>
    internal static void ApplySettings(SettingsModel settings)
    {
        var culture = CultureInfo.GetCultureInfo(settings.Language switch
        {
            Language.Russian => "ru-RU",
            Language.Spanish => "es-ES",
            Language.Portuguese => "pt-PT",
            _ => "en-US"
        });
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
        if (Current != null && settings.Theme == Theme.White)
        {
            Current.RequestedThemeVariant = ThemeVariant.Light;
        }
    }

    /// <summary>
    /// Adds a factory to Splat's current locator for every closed service type of
    /// <paramref name="services"/>, so <c>Locator.Current.GetService</c> finds what the container
    /// holds. The locator itself stays, with what Avalonia, ReactiveUI and
    /// <c>RegisterInteractiveRunner</c> put in it. A type registered several times (the contact
    /// migrations) gets one factory per registration, in order, so Splat's <c>GetServices</c> lists
    /// the same instances as the container's and <c>GetService</c> returns the last one, as the
    /// container does.
    /// </summary>
    internal static void RegisterInSplat(IServiceCollection services, IServiceProvider provider)
    {
        var serviceTypes = services
            .Where(descriptor => !descriptor.IsKeyedService && !descriptor.ServiceType.IsGenericTypeDefinition)
            .GroupBy(descriptor => descriptor.ServiceType);
        foreach (var group in serviceTypes)
        {
            var type = group.Key;
            var count = group.Count();
            if (count == 1)
            {
                Locator.CurrentMutable.Register(() => provider.GetService(type), type);
                continue;
            }
            for (var index = 0; index < count; index++)
            {
                var position = index;
                Locator.CurrentMutable.Register(() => provider.GetServices(type).ElementAt(position), type);
            }
        }
    }
}
