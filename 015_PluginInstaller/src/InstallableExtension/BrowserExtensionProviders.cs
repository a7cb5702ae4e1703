/*
 * Registers the suite's extension with a Chromium-family browser or with Firefox, and checks that
 * registration. The Chromium provider writes a small JSON file into the browser's
 * external-extensions directory. That file points either at an update service or at a .crx copied
 * into the app data folder. The provider then removes the extension's id from the external
 * uninstalls list in the profile's preferences, and IsInstalledAsync checks both of these files in
 * the same terms. The Firefox provider copies the packaged .xpi into the user's add-on folder,
 * named after the add-on id.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using EvvivioRpa.Paths.Helpers;
using PluginInstaller.InstallableExtension.ChromePreference;
using PluginInstaller.Resources;
using PluginInstaller.Services;

namespace PluginInstaller.InstallableExtension;

/// <summary>
/// Registers the suite's extension as an external extension of a Chromium-family browser: a
/// preferences file named after the extension's id, pointing either at the extension in the web
/// store or at the packaged .crx. An id that the user once removed is listed in the profile's
/// preferences under external uninstalls, and the browser would skip it, so it is taken off that list.
/// </summary>
internal sealed class ChromiumExtensionProvider(ChromiumBrowserLocation browser, bool useCrx) : ExtensionProvider
{
    /// <summary>The id of the suite's browser extension.</summary>
    internal const string ExtensionId = "fpgoipnnbbcodgehafbgdapopeohllko";

    private const string WebStoreUpdateUrl = "https://clients2.google.com/service/update2/crx";
    private const string ExtensionVersion = "1.0.0";

    /// <summary>
    /// Named after the extension id with a .json ending; the check and the install both rely on
    /// this one path.
    /// </summary>
    private string RegistrationFile => Path.Combine(browser.ExternalExtensionsDirectory, ExtensionId + ".json");

    /// <summary>
    /// In crx mode the registration stores this absolute path, so the copied .crx has to stay here
    /// after installing.
    /// </summary>
    private string InstalledCrx => Path.Combine(AppDirectories.AppData, "BrowserExtensions", "extension.crx");

    public override string Description => string.Format(Messages.BrowserExtension_Description, browser.ExternalExtensionsDirectory);

    public override Task<bool> IsInstalledAsync()
    {
        if (!FileSystem.File.Exists(RegistrationFile))
            return Task.FromResult(false);

        var registration = JsonNode.Parse(FileSystem.File.ReadAllText(RegistrationFile));
        // The key checked must match this provider's mode. A file written in update-URL mode
        // counts as not installed for a crx provider, and the other way round.
        var key = useCrx ? "external_crx" : "external_update_url";
        if (registration?[key] is null)
            return Task.FromResult(false);

        // Without a preferences file there is no uninstall list to consult, so the registration
        // alone counts as installed.
        if (!FileSystem.File.Exists(browser.PreferencesFile))
            return Task.FromResult(true);

        var preferences = JsonSerializer.Deserialize<RootObject>(FileSystem.File.ReadAllText(browser.PreferencesFile));
        var uninstalled = preferences?.Extensions?.ExternalUninstalls ?? [];
        // Counts as installed only when the id is absent from external uninstalls; a missing
        // extensions section or list is treated as empty.
        return Task.FromResult(!uninstalled.Any(id => id?.ToString() == ExtensionId));
    }

    public override Task<InstallationResult> TryInstallExtensionAsync()
    {
        try
        {
            var registration = new JsonObject();
            if (useCrx)
            {
                FileSystem.Directory.CreateDirectory(Path.GetDirectoryName(InstalledCrx)!);
                FileSystem.File.Copy(Path.Combine(BrowserLocations.PackagedExtensionsDirectory, "extension.crx"), InstalledCrx, true);
                registration["external_crx"] = InstalledCrx;
                registration["external_version"] = ExtensionVersion;
            }
            else
            {
                registration["external_update_url"] = WebStoreUpdateUrl;
            }

            FileSystem.Directory.CreateDirectory(browser.ExternalExtensionsDirectory);
            // Replaces any earlier registration, so switching modes leaves only the keys of the
            // current one.
            FileSystem.File.WriteAllText(RegistrationFile, registration.ToJsonString());
            // Runs after the registration is written, so an error here leaves the new file in
            // place while the result reports failure.
            ForgetUninstall();
            return Task.FromResult(new InstallationResult(true, string.Format(Messages.BrowserExtension_Installed, browser.Name), Caption));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            // Only I/O, access and JSON errors become a failure result; any other exception
            // reaches the caller.
            return Task.FromResult(Failure(e));
        }
    }

    private void ForgetUninstall()
    {
        if (!FileSystem.File.Exists(browser.PreferencesFile))
            return;

        var preferences = JsonNode.Parse(FileSystem.File.ReadAllText(browser.PreferencesFile));
        // When the preferences lack this array, nothing is written and the file stays untouched.
        if (preferences?["extensions"]?["external_uninstalls"] is JsonArray uninstalled)
        {
            // ToList takes a snapshot so that entries can be removed from the array while looping;
            // every copy of the id is removed.
            foreach (var entry in uninstalled.Where(e => e?.GetValue<string>() == ExtensionId).ToList())
                uninstalled.Remove(entry);

            // The whole document is written back from the parsed node, so other settings are kept
            // but the file's original formatting is not.
            FileSystem.File.WriteAllText(browser.PreferencesFile, preferences.ToJsonString());
        }
    }
}

/// <summary>Places the suite's add-on where Firefox takes add-ons installed for the current user.</summary>
internal sealed class FirefoxExtensionProvider : ExtensionProvider
{
    internal const string AddOnId = "rpa-extension@evvivio";

    /// <summary>
    /// Named with the add-on id, so a second install overwrites the same file.
    /// </summary>
    private static string InstalledXpi => Path.Combine(BrowserLocations.FirefoxExtensionsDirectory, AddOnId + ".xpi");

    public override string Description => string.Format(Messages.BrowserExtension_Description, BrowserLocations.FirefoxExtensionsDirectory);

    /// <summary>
    /// The .xpi only has to exist; its content and version are not compared.
    /// </summary>
    public override Task<bool> IsInstalledAsync() => Task.FromResult(FileSystem.File.Exists(InstalledXpi));

    public override Task<InstallationResult> TryInstallExtensionAsync()
    {
        try
        {
            FileSystem.Directory.CreateDirectory(BrowserLocations.FirefoxExtensionsDirectory);
            FileSystem.File.Copy(Path.Combine(BrowserLocations.PackagedExtensionsDirectory, "extension.xpi"), InstalledXpi, true);
            return Task.FromResult(new InstallationResult(true, string.Format(Messages.BrowserExtension_Installed, "Firefox"), Caption));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(Failure(e));
        }
    }
}
