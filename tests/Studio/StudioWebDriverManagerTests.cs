/*
 * Takes the web-driver manager window through a driver's life. It shows the window and takes the
 * SeleniumChrome entry from its view model, starting from no driver file. It installs through the
 * Install button's command and closes the box that reports it, then points the recorded source at
 * another address and uninstalls. After each asynchronous step, InstallerFixture.WaitFor polls
 * until its result shows.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using PluginInstaller.InstallableExtension;
using PluginInstaller.InstallableExtension.SeleniumExtensionProvider;
using Studio.Views.SettingsScreen;
using Tests.Installer;

namespace Tests.Studio;

/// <summary>The web-driver manager that the settings screen's web-driver panel opens, against the driver download stand-in.</summary>
[Collection("Installer")]
public class StudioWebDriverManagerTests(InstallerFixture installer)
{
    [AvaloniaFact]
    public async Task The_manager_installs_a_driver_offers_an_update_when_another_is_published_and_uninstalls_it()
    {
        // The fixture is not used directly; taking it as a constructor argument makes xUnit set it
        // up before this test runs.
        _ = installer;
        var window = new WebDriverManagerWindow();
        window.Show();
        var viewModel = window.ViewModel!;
        var chrome = viewModel.WebDrivers.Single(d => d.Type == ExtensionTypes.SeleniumChrome);
        var provider = (SeleniumExtensionProviderBase)ExtensionProvider.GetProvider(ExtensionTypes.SeleniumChrome)!;
        Directory.CreateDirectory(Path.GetDirectoryName(provider.DriverPath)!);
        // The driver file is removed and the installed state checked again, so the test always
        // starts with no driver installed.
        File.Delete(provider.DriverPath);
        await chrome.CheckIsExtensionInstalledAsync();
        Button Button(string name) => window.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == name);

        // Install shows its result over the manager.
        await InstallerFixture.WaitFor(() => Button("InstallButton").Command is not null);
        // Install runs with the Chrome entry selected in the manager's only combo box.
        window.GetLogicalDescendants().OfType<ComboBox>().Single().SelectedItem = chrome;
        Button("InstallButton").Command!.Execute(null);
        await InstallerFixture.WaitFor(() => window.OwnedWindows.Count == 1);
        var box = window.OwnedWindows[0];
        Assert.Contains("Chrome driver is installed", box.GetLogicalDescendants().OfType<SelectableTextBlock>().Single(t => t.Name == "Text").Text);
        // Clicking the box's first button closes it; only then does the wait accept the driver as
        // installed.
        box.GetLogicalDescendants().OfType<Button>().First().RaiseEvent(new RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
        await InstallerFixture.WaitFor(() => window.OwnedWindows.Count == 0 && chrome.IsInstalled);
        Assert.True(File.Exists(provider.DriverPath));
        // Right after a fresh install, Update cannot run.
        Assert.False(Button("UpdateButton").Command!.CanExecute(null));

        // A driver downloaded from an address that is no longer the published one can be updated.
        File.WriteAllText(provider.DriverPath + ".source", "http://127.0.0.1:9/old/chromedriver.zip");
        // Once the .source file beside the driver names another address, the update check reports
        // an update and Update can run.
        await chrome.CheckIsUpdateAvailableAsync();
        Assert.True(Button("UpdateButton").Command!.CanExecute(null));

        Button("UninstallButton").Command!.Execute(null);
        // Uninstalling removes the driver file and clears the update flag too.
        await InstallerFixture.WaitFor(() => !chrome.IsInstalled);
        Assert.False(File.Exists(provider.DriverPath));
        Assert.False(chrome.IsUpdateAvailable);
        window.Close();
    }
}
