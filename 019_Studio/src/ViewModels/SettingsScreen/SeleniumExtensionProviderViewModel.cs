using System.Reactive;
using System.Reactive.Linq;
using BR.Enums;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using ReactiveUI;
using Studio.Localization;
using UI.Core;

namespace Studio.ViewModels.SettingsScreen;

/// <summary>
/// The web-driver panel of the settings screen: the Selenium drivers that can be installed on this
/// system, each through the PluginInstaller's own <see cref="ExtensionViewModel"/>. The panel is
/// installed when any driver is; its long description has a line for each driver. Its command
/// opens the web-driver manager, where a driver is installed, updated or removed.
/// </summary>
public class SeleniumExtensionProviderViewModel : ViewModelBase
{
    private readonly IReadOnlyList<ExtensionViewModel> _drivers;

    private bool _isInstalled;
    private string _shortVersionDesc = UIElements.WebDriverManager_StatusNotInstalled;
    private string _longVersionDesc = string.Empty;

    public SeleniumExtensionProviderViewModel()
    {
        // A driver with no installer on this system (the Windows-only ones) is left out.
        _drivers = Models.WebDriverExtensionCreator.DriverTypes
            .Where(type => ExtensionProvider.GetProvider(type) is not null)
            .Select(type => new ExtensionViewModel(type))
            .ToList();

        _drivers
            .Select(driver => driver.WhenAnyValue(x => x.IsInstalled, x => x.ShortVersionDesc))
            .Merge()
            .Subscribe(_ => UpdateState());

        // The drivers' states are read again once the manager is closed.
        InstallExtensionCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await ShowWebDriverManager.Handle(Unit.Default);
            await CheckDriversAsync();
        });

        _ = CheckDriversAsync();
    }

    /// <summary>Whether any driver is installed.</summary>
    public bool IsInstalled
    {
        get => _isInstalled;
        private set => this.RaiseAndSetIfChanged(ref _isInstalled, value);
    }

    /// <summary>Installed or not installed, for the panel as a whole.</summary>
    public string ShortVersionDesc
    {
        get => _shortVersionDesc;
        private set => this.RaiseAndSetIfChanged(ref _shortVersionDesc, value);
    }

    /// <summary>A line for each driver: its name and state.</summary>
    public string LongVersionDesc
    {
        get => _longVersionDesc;
        private set => this.RaiseAndSetIfChanged(ref _longVersionDesc, value);
    }

    /// <summary>Opens the web-driver manager.</summary>
    public ReactiveCommand<Unit, Unit> InstallExtensionCommand { get; }

    /// <summary>Asks the view to show the web-driver manager and waits until it is closed.</summary>
    public Interaction<Unit, Unit> ShowWebDriverManager { get; } = new();

    private Task CheckDriversAsync() => Task.WhenAll(_drivers.Select(driver => driver.CheckIsExtensionInstalledAsync()));

    private void UpdateState()
    {
        IsInstalled = _drivers.Any(driver => driver.IsInstalled);
        ShortVersionDesc = IsInstalled
            ? UIElements.WebDriverManager_StatusInstalled
            : UIElements.WebDriverManager_StatusNotInstalled;
        LongVersionDesc = string.Join(
            Environment.NewLine,
            _drivers.Select(driver => $"{driver.Type.GetDisplayValue()}: {driver.ShortVersionDesc}"));
    }
}
