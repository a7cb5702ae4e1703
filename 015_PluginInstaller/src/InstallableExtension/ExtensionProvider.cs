using System.IO.Abstractions;
using BR.Enums;
using PluginInstaller.InstallableExtension.SeleniumExtensionProvider;
using PluginInstaller.Resources;
using PluginInstaller.Services;

namespace PluginInstaller.InstallableExtension;

/// <summary>Installs one kind of extension and tells whether it is installed.</summary>
public abstract class ExtensionProvider
{
    public ExtensionTypes Type { get; private set; }

    /// <summary>What installing does and where it puts things.</summary>
    public abstract string Description { get; }

    internal IFileSystem FileSystem { get; private set; } = new FileSystem();

    protected string Caption => Type.GetDisplayValue();

    /// <summary>
    /// The provider of the type on this system; null when the type is not supported here (the
    /// Windows add-ons, and the browser extensions outside the systems whose files are known).
    /// </summary>
    public static ExtensionProvider? GetProvider(ExtensionTypes type) => GetProvider(type, new FileSystem());

    internal static ExtensionProvider? GetProvider(ExtensionTypes type, IFileSystem fileSystem)
    {
        ExtensionProvider? provider = type switch
        {
            ExtensionTypes.Chrome when OperatingSystem.IsLinux() => new ChromiumExtensionProvider(BrowserLocations.Chromium, useCrx: false),
            ExtensionTypes.ChromeCrx when OperatingSystem.IsLinux() => new ChromiumExtensionProvider(BrowserLocations.Chromium, useCrx: true),
            ExtensionTypes.Yandex when OperatingSystem.IsLinux() => new ChromiumExtensionProvider(BrowserLocations.Yandex, useCrx: false),
            ExtensionTypes.Firefox => new FirefoxExtensionProvider(),
            ExtensionTypes.SeleniumChrome => new SeleniumChromeExtensionProvider(),
            ExtensionTypes.SeleniumFirefox => new SeleniumFirefoxExtensionProvider(),
            ExtensionTypes.SeleniumYandex => new SeleniumYandexExtensionProvider(),
            ExtensionTypes.SeleniumOpera => new SeleniumOperaExtensionProvider(),
            ExtensionTypes.SeleniumEdgeChromium => new SeleniumEdgeChromiumExtensionProvider(),
            _ => null
        };

        if (provider != null)
        {
            provider.Type = type;
            provider.FileSystem = fileSystem;
        }

        return provider;
    }

    public abstract Task<bool> IsInstalledAsync();

    /// <summary>Installs; a failure comes back as a result that is not installed, with its reason.</summary>
    public abstract Task<InstallationResult> TryInstallExtensionAsync();

    protected InstallationResult Failure(Exception e)
        => new(false, string.Format(Messages.Extension_InstallFailed, e.Message), Caption);
}
