/*
 * Tests the plugin installer three ways: through its headless Avalonia window, through its console
 * entry point, and through the extension providers directly. Driver providers download from the
 * fixture's server, and one test points them elsewhere before restoring the fixture's URL. Driver
 * files live in the shared web driver directory, so tests create or delete them first to set each
 * panel's installed state. Browser extension providers get a mock file system, so registration and
 * preference files are checked without touching real browser profiles.
 */
using System.IO.Abstractions.TestingHelpers;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using EvvivioRpa.Paths.Helpers;
using PluginInstaller.Controls;
using PluginInstaller.InstallableExtension;
using PluginInstaller.InstallableExtension.SeleniumExtensionProvider;
using PluginInstaller.Services;
using PluginInstaller.ViewModels;
using PluginInstaller.Views;

namespace Tests.Installer;

[Collection("Installer")]
public class InstallerTests(InstallerFixture installer)
{
    /// <summary>
    /// These are the driver types whose providers derive from the shared driver base; the download
    /// test installs each of them in turn.
    /// </summary>
    private static readonly ExtensionTypes[] Drivers =
        [ExtensionTypes.SeleniumChrome, ExtensionTypes.SeleniumFirefox, ExtensionTypes.SeleniumYandex, ExtensionTypes.SeleniumOpera, ExtensionTypes.SeleniumEdgeChromium];

    private static string DriverFile(string name) => Path.Combine(AppDirectories.PathToWebDriver, name);

    /// <summary>
    /// Presses the panel's first button through its command, then waits for the single message box
    /// the window comes to own. It reads that box's text block named Text, closes the box with its
    /// Ok button, and waits until no owned window is left, so the next press starts from a clean
    /// state.
    /// </summary>
    private static async Task<string> PressAndReadMessage(Window window, Control panel)
    {
        // A click runs the button's command.
        panel.GetLogicalDescendants().OfType<Button>().First().Command!.Execute(null);
        await InstallerFixture.WaitFor(() => window.OwnedWindows.Count == 1);
        var box = window.OwnedWindows[0];
        var text = box.GetLogicalDescendants().OfType<SelectableTextBlock>().Single(t => t.Name == "Text").Text!;
        box.GetLogicalDescendants().OfType<Button>().Single(b => b.Name == "Ok").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await InstallerFixture.WaitFor(() => window.OwnedWindows.Count == 0);
        return text;
    }

    [AvaloniaFact]
    public async Task Window_shows_states_installs_on_click_reports_and_swaps_the_chrome_panel()
    {
        // An empty driver file is enough for one driver to count as installed. Another driver's
        // file is removed so that driver starts uninstalled.
        Directory.CreateDirectory(AppDirectories.PathToWebDriver);
        File.WriteAllText(DriverFile("yandexdriver"), "");
        File.Delete(DriverFile("operadriver"));
        var window = new MainWindow { ViewModel = new MainWindowViewModel() };
        window.Show();
        ExtensionPanel Panel(ExtensionTypes type)
            => window.GetVisualDescendants().OfType<ExtensionView>().Single(v => v.ViewModel!.Type == type).ExtensionPanel!;

        // Panels load asynchronously, so the test waits until every extension view exists and the
        // pre-made driver file has been detected.
        await InstallerFixture.WaitFor(() => window.GetVisualDescendants().OfType<ExtensionView>().Count() == 14 && Panel(ExtensionTypes.SeleniumYandex).IsInstalled);
        Assert.Equal("Installed", Panel(ExtensionTypes.SeleniumYandex).ShortVersionDesc);
        Assert.False(Panel(ExtensionTypes.SeleniumOpera).IsInstalled);

        // Pressing the uninstalled driver's button installs it, and the panel's state must follow.
        var message = await PressAndReadMessage(window, Panel(ExtensionTypes.SeleniumOpera));
        Assert.Contains("Opera driver is installed", message);
        Assert.True(Panel(ExtensionTypes.SeleniumOpera).IsInstalled);
        // A type the installer cannot handle still opens a message box, whose text says it is not
        // supported.
        Assert.Contains("not supported", await PressAndReadMessage(window, Panel(ExtensionTypes.Java)));
        Assert.True(Panel(ExtensionTypes.CitrixWorkspace).ForceShowLongVersionDesc);

        // Checking this box swaps the plain extension's view for its packaged counterpart; the two
        // are never shown side by side.
        window.FindControl<CheckBox>("UseCrxCheckBox")!.IsChecked = true;
        await InstallerFixture.WaitFor(() => window.GetVisualDescendants().OfType<ExtensionView>().Any(v => v.ViewModel!.Type == ExtensionTypes.ChromeCrx));
        Assert.DoesNotContain(window.GetVisualDescendants().OfType<ExtensionView>(), v => v.ViewModel!.Type == ExtensionTypes.Chrome);
        window.Close();
    }

    [Fact]
    public void Console_checks_every_name_first_then_installs_each()
    {
        var output = new StringWriter();
        var standardOutput = Console.Out;
        // Console.Out is process-wide, so output is captured in a writer and always restored in
        // finally.
        Console.SetOut(output);
        try
        {
            File.Delete(DriverFile("yandexdriver"));
            // An unknown name makes Main return 1 before anything is installed, and the
            // still-missing driver file proves it. All names are checked before any install runs.
            Assert.Equal(1, global::PluginInstaller.Program.Main(["SeleniumYandex", "NoSuchType"]));
            Assert.Contains("NoSuchType", output.ToString());
            Assert.False(File.Exists(DriverFile("yandexdriver")));

            // Names match regardless of case. An unsupported type is reported without failing the
            // run, and the exit code is 0.
            Assert.Equal(0, global::PluginInstaller.Program.Main(["java", "seleniumyandex"]));
            Assert.Contains("Java not supported", output.ToString());
            Assert.Contains("SeleniumYandex is installed", output.ToString());
            Assert.True(File.Exists(DriverFile("yandexdriver")));
        }
        finally
        {
            Console.SetOut(standardOutput);
        }
    }

    [Fact]
    public async Task Each_driver_is_downloaded_unpacked_and_made_executable_where_the_web_steps_look()
    {
        foreach (var type in Drivers)
        {
            // Each driver type must map to a provider that derives from the driver base. Deleting
            // its file first forces the install to perform a real download.
            var provider = Assert.IsAssignableFrom<SeleniumExtensionProviderBase>(ExtensionProvider.GetProvider(type));
            File.Delete(provider.DriverPath);
            Assert.False(await provider.IsInstalledAsync());

            var result = await provider.TryInstallExtensionAsync();

            Assert.True(result.IsInstalled, result.Message);
            Assert.True(await provider.IsInstalledAsync());
            // The installed driver must be a shell script, which shows the download was unpacked.
            // The user-execute bit must also be set.
            Assert.StartsWith("#!/bin/sh", File.ReadAllText(provider.DriverPath));
            Assert.True(File.GetUnixFileMode(provider.DriverPath).HasFlag(UnixFileMode.UserExecute));
        }

        // One driver type has no provider at all, and GetProvider returns null for it.
        Assert.Null(ExtensionProvider.GetProvider(ExtensionTypes.SeleniumInternetExplorer));
    }

    [Fact]
    public async Task Driver_source_that_does_not_answer_gives_a_failed_result()
    {
        // Nothing is expected to answer here, so the install must end in a failed result carrying
        // a message rather than an exception. The finally block restores the fixture's URL for the
        // other tests.
        Environment.SetEnvironmentVariable("EVVIVIO_GITHUB_API_URL", "http://127.0.0.1:9");
        try
        {
            var result = await ExtensionProvider.GetProvider(ExtensionTypes.SeleniumOpera)!.TryInstallExtensionAsync();
            Assert.False(result.IsInstalled);
            Assert.StartsWith("The installation failed", result.Message);
        }
        finally
        {
            Environment.SetEnvironmentVariable("EVVIVIO_GITHUB_API_URL", installer.Url);
        }
    }

    [Fact]
    public async Task Browser_extensions_are_registered_and_a_past_uninstall_is_forgotten()
    {
        var fs = new MockFileSystem();
        var id = ChromiumExtensionProvider.ExtensionId;
        var preferences = BrowserLocations.Chromium.PreferencesFile;
        // The preferences list this extension as uninstalled, next to another ID, and also hold an
        // unrelated browser section. This lets the test check that only the one entry is removed.
        fs.AddFile(preferences, new MockFileData($"{{\"extensions\":{{\"external_uninstalls\":[\"{id}\",\"other\"]}},\"browser\":{{\"kept\":1}}}}"));
        fs.AddFile(Path.Combine(BrowserLocations.PackagedExtensionsDirectory, "extension.crx"), new MockFileData("crx"));
        fs.AddFile(Path.Combine(BrowserLocations.PackagedExtensionsDirectory, "extension.xpi"), new MockFileData("xpi"));
        var registration = Path.Combine(BrowserLocations.Chromium.ExternalExtensionsDirectory, id + ".json");

        var chrome = ExtensionProvider.GetProvider(ExtensionTypes.Chrome, fs)!;
        Assert.False(await chrome.IsInstalledAsync());
        // A registration file alone is not enough: while its ID is in the uninstall list, the
        // extension still counts as not installed.
        fs.AddFile(registration, new MockFileData("{\"external_update_url\":\"x\"}"));
        Assert.False(await chrome.IsInstalledAsync());
        Assert.True((await chrome.TryInstallExtensionAsync()).IsInstalled);

        Assert.True(await chrome.IsInstalledAsync());
        // Installing drops only this ID from the uninstall list and rewrites the file without
        // losing its other keys.
        var written = JsonNode.Parse(fs.File.ReadAllText(preferences))!;
        Assert.Equal("[\"other\"]", written["extensions"]!["external_uninstalls"]!.ToJsonString());
        Assert.Equal(1, (int)written["browser"]!["kept"]!);

        var crx = ExtensionProvider.GetProvider(ExtensionTypes.ChromeCrx, fs)!;
        Assert.False(await crx.IsInstalledAsync());
        Assert.True((await crx.TryInstallExtensionAsync()).IsInstalled);
        // The packaged provider writes an external_crx path into the registration, and the file at
        // that path must hold the same content as the packaged crx file.
        var crxFile = (string)JsonNode.Parse(fs.File.ReadAllText(registration))!["external_crx"]!;
        Assert.Equal("crx", fs.File.ReadAllText(crxFile));

        var firefox = ExtensionProvider.GetProvider(ExtensionTypes.Firefox, fs)!;
        // This provider uses the same mock file system and reports installed only after its own
        // install has run.
        Assert.False(await firefox.IsInstalledAsync());
        Assert.True((await firefox.TryInstallExtensionAsync()).IsInstalled);
        Assert.True(await firefox.IsInstalledAsync());
    }
}
