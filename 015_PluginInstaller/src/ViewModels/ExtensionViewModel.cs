using System.Reactive;
using System.Reactive.Linq;
using BR.Enums;
using PluginInstaller.InstallableExtension;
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

    private async Task<InstallationResult> InstallAsync()
    {
        var caption = Type.GetDisplayValue();
        var result = _provider is null
            ? new InstallationResult(false, string.Format(Messages.Extension_NotSupported, caption), caption)
            : await Task.Run(_provider.TryInstallExtensionAsync);

        await CheckIsExtensionInstalledAsync();
        await ShowMessageInteraction.Handle(result);
        return result;
    }
}
