using System.Collections.ObjectModel;
using BR.Enums;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;

namespace Studio.ViewModels.SettingsScreen.Models;

/// <summary>The web drivers the web-driver manager offers: those with an installer on this system.</summary>
public class WebDriverExtensionCreator
{
    /// <summary>The Selenium drivers of the suite; those with no installer on this system are left out where they are offered.</summary>
    internal static readonly ExtensionTypes[] DriverTypes =
    [
        ExtensionTypes.SeleniumChrome,
        ExtensionTypes.SeleniumFirefox,
        ExtensionTypes.SeleniumYandex,
        ExtensionTypes.SeleniumEdgeChromium,
        ExtensionTypes.SeleniumOpera,
    ];

    /// <summary>A driver for each type, installed into the folder; each learns whether it is installed and whether a newer one is published.</summary>
    public ObservableCollection<ExtensionViewModel> GetDrivers(string installationDirectory)
    {
        var drivers = new ObservableCollection<ExtensionViewModel>(DriverTypes
            .Where(type => ExtensionProvider.GetProvider(type) is not null)
            .Select(type => new ExtensionViewModel(type) { InstallationDirectory = installationDirectory }));

        foreach (var driver in drivers)
        {
            _ = driver.CheckIsExtensionInstalledAsync();
            _ = driver.CheckIsUpdateAvailableAsync();
        }

        return drivers;
    }
}
