using System.Reactive;
using System.Reactive.Linq;
using BR.Enums;
using PluginInstaller.InstallableExtension;
using PluginInstaller.InstallableExtension.SeleniumExtensionProvider;
using PluginInstaller.Resources;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace PluginInstaller.ViewModels;

/// <summary>
/// One extension panel: whether the extension is installed, what installing it does, and the
/// command that installs it and then reports the result through <see cref="ShowMessageInteraction"/>.
/// </summary>
public partial class ExtensionViewModel : ReactiveObject
{
    private readonly ExtensionProvider? _provider;

    public ExtensionViewModel(ExtensionTypes type)
    {
        Type = type;
        _provider = ExtensionProvider.GetProvider(type);
        ShortVersionDesc = Messages.Extension_NotInstalled;
        LongVersionDesc = _provider?.Description ?? string.Format(Messages.Extension_NotSupported, type.GetDisplayValue());
        // An extension that can't be installed here says why at once.
        ForceShowLongVersionDesc = _provider is null;
        InstallExtensionCommand = ReactiveCommand.CreateFromTask(InstallAsync);
    }

    public ExtensionTypes Type { get; }

    [Reactive]
    public partial bool IsInstalled { get; private set; }

    [Reactive]
    public partial string ShortVersionDesc { get; private set; }

    [Reactive]
    public partial string LongVersionDesc { get; private set; }

    public bool ForceShowLongVersionDesc { get; }

    /// <summary>Whether a driver newer than the installed one is published.</summary>
    [Reactive]
    public partial bool IsUpdateAvailable { get; private set; }

    /// <summary>The folder the extension is installed into, for the user to open; empty when not known.</summary>
    public string InstallationDirectory { get; init; } = string.Empty;

    public ReactiveCommand<Unit, InstallationResult> InstallExtensionCommand { get; }

    /// <summary>Asks the view to show the result of an install and waits until it has been seen.</summary>
    public Interaction<InstallationResult, Unit> ShowMessageInteraction { get; } = new();

    /// <summary>Reads the installed state from the system; a failure to read it counts as not installed.</summary>
    public async Task CheckIsExtensionInstalledAsync()
    {
        bool installed;
        try
        {
            installed = _provider is not null && await Task.Run(_provider.IsInstalledAsync);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            installed = false;
        }

        IsInstalled = installed;
        ShortVersionDesc = installed ? Messages.Extension_Installed : Messages.Extension_NotInstalled;
    }

    /// <summary>Installs in the background; the result is shown through <see cref="ShowMessageInteraction"/>.</summary>
    public void Install() => InstallExtensionCommand.Execute().Subscribe(_ => { }, _ => { });

    /// <summary>Installs the newest driver over the installed one.</summary>
    public void UpdateDriver() => Install();

    /// <summary>Removes an installed driver.</summary>
    public void Uninstall()
    {
        (_provider as SeleniumExtensionProviderBase)?.Uninstall();
        IsUpdateAvailable = false;
        _ = CheckIsExtensionInstalledAsync();
    }

    /// <summary>Compares an installed driver with the one now published; a failure to learn it counts as no update.</summary>
    public async Task CheckIsUpdateAvailableAsync()
    {
        try
        {
            IsUpdateAvailable = _provider is SeleniumExtensionProviderBase driver && await driver.IsUpdateAvailableAsync();
        }
        catch (Exception e) when (e is HttpRequestException or IOException or UnauthorizedAccessException or Newtonsoft.Json.JsonException)
        {
            IsUpdateAvailable = false;
        }
    }

    private async Task<InstallationResult> InstallAsync()
    {
        var caption = Type.GetDisplayValue();
        var result = _provider is null
            ? new InstallationResult(false, string.Format(Messages.Extension_NotSupported, caption), caption)
            : await Task.Run(_provider.TryInstallExtensionAsync);

        await CheckIsExtensionInstalledAsync();
        IsUpdateAvailable &= !result.IsInstalled;
        await ShowMessageInteraction.Handle(result);
        return result;
    }
}
