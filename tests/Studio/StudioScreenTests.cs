using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio.Controls;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.SettingsScreen;
using Studio.Views.SettingsScreen;

namespace Tests.Studio;

/// <summary>The Studio's screens, shown by its main view model as its start-up joins them.</summary>
public class StudioScreenTests
{
    [AvaloniaFact]
    public async Task The_settings_screen_saves_and_applies_a_setting_and_goes_back_to_the_previous_screen()
    {
        Environment.SetEnvironmentVariable("EVVIVIO_STUDIO_DATA_DIR", Directory.CreateTempSubdirectory("studio-settings-").FullName);
        // As the Studio's App.axaml merges them: the settings screen builds itself from them.
        Application.Current!.Resources.MergedDictionaries.Add(new UiKitResources());
        ApplicationSettings.TryLoad(out var settings);
        var services = new ServiceCollection().AddSingleton(settings).AddViewModels().BuildServiceProvider();
        var main = services.GetRequiredService<MainViewModel>();

        await main.ShowAboutCommand.Execute().ToTask();
        await main.ShowSettingsCommand.Execute().ToTask();
        var screen = Assert.IsType<SettingsScreenViewModel>(main.Router.GetCurrentViewModel());
        var window = new Window { Content = new SettingsScreenView { ViewModel = screen } };
        window.Show();

        screen.EnableAutoSave = true;
        screen.AppTheme = AppTheme.Dark;
        ApplicationSettings.TryLoad(out var saved);
        Assert.True(saved.EnableAutoSave);
        Assert.Equal(ThemeVariant.Dark, Application.Current.RequestedThemeVariant);

        await screen.ReturnToPreviousScreen.Execute().ToTask();
        Assert.IsType<AboutProductViewModel>(main.Router.GetCurrentViewModel());
        Application.Current.RequestedThemeVariant = ThemeVariant.Default;
        window.Close();
    }
}
