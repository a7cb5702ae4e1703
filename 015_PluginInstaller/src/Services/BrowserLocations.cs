namespace PluginInstaller.Services;

/// <summary>Where a Chromium-family browser looks for external extensions and keeps its profile preferences.</summary>
public sealed record ChromiumBrowserLocation(string Name, string ExternalExtensionsDirectory, string PreferencesFile);

/// <summary>The files the browsers read extensions from, on this system.</summary>
public static class BrowserLocations
{
    private static string ConfigDirectory => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

    public static ChromiumBrowserLocation Chromium
        => new("Chromium", "/usr/share/chromium/extensions", Path.Combine(ConfigDirectory, "chromium", "Default", "Preferences"));

    public static ChromiumBrowserLocation Yandex
        => new("Yandex Browser", "/usr/share/yandex-browser/extensions", Path.Combine(ConfigDirectory, "yandex-browser", "Default", "Preferences"));

    /// <summary>The folder from which Firefox takes add-ons placed for the current user.</summary>
    public static string FirefoxExtensionsDirectory
    {
        get
        {
            const string firefoxId = "{ec8030f7-c20a-464f-9b0e-13a3a9e97384}";
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
            if (OperatingSystem.IsWindows())
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Mozilla", "Extensions", firefoxId);
            if (OperatingSystem.IsMacOS())
                return Path.Combine(home, "Library", "Application Support", "Mozilla", "Extensions", firefoxId);
            return Path.Combine(home, ".mozilla", "extensions", firefoxId);
        }
    }

    /// <summary>The suite's extension packages, shipped beside the program.</summary>
    public static string PackagedExtensionsDirectory => Path.Combine(AppContext.BaseDirectory, "BrowserExtensions");
}

/// <summary>
/// The servers the web drivers are downloaded from. Each is a setting (an environment variable);
/// without it the public server is used.
/// </summary>
public static class DriverSources
{
    public static string GitHubApi => Setting("EVVIVIO_GITHUB_API_URL", "https://api.github.com");

    public static string ChromeForTesting => Setting("EVVIVIO_CHROME_FOR_TESTING_URL", "https://googlechromelabs.github.io/chrome-for-testing");

    public static string EdgeDriver => Setting("EVVIVIO_EDGEDRIVER_URL", "https://msedgedriver.azureedge.net");

    private static string Setting(string name, string defaultValue)
        => (Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : defaultValue).TrimEnd('/');
}
