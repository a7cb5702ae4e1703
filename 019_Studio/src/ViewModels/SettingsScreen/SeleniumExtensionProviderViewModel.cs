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
/// installed when any driver is; its long description has a line for each driver, with the
/// reason of a failed install. Installing installs (or updates) every driver.
/// </summary>
public class SeleniumExtensionProviderViewModel : ViewModelBase
{
    private static readonly ExtensionTypes[] DriverTypes =
    [
        ExtensionTypes.SeleniumChrome,
        ExtensionTypes.SeleniumFirefox,
        ExtensionTypes.SeleniumYandex,
        ExtensionTypes.SeleniumEdgeChromium,
        ExtensionTypes.SeleniumOpera,
        ExtensionTypes.SeleniumEdge,
        ExtensionTypes.SeleniumInternetExplorer,
    ];

    /// <summary>The last failed install of each driver, until it installs.</summary>
    private readonly Dictionary<ExtensionTypes, InstallationResult> _failures = new();

    private readonly IReadOnlyList<ExtensionViewModel> _drivers;

    private bool _isInstalled;
    private string _shortVersionDesc = UIElements.WebDriverManager_StatusNotInstalled;
    private string _longVersionDesc = string.Empty;

    public SeleniumExtensionProviderViewModel()
    {
        // A driver with no installer on this system (the Windows-only ones) is left out.
        _drivers = DriverTypes
            .Where(type => ExtensionProvider.GetProvider(type) is not null)
            .Select(type => new ExtensionViewModel(type))
            .ToList();

        foreach (var driver in _drivers)
        {
            // The driver's result is shown here, in the long description, not in a box of its own.
            driver.ShowMessageInteraction.RegisterHandler(context =>
            {
                if (context.Input.IsInstalled)
                {
                    _failures.Remove(driver.Type);
                }
                else
                {
                    _failures[driver.Type] = context.Input;
                }

                context.SetOutput(Unit.Default);
            });

            // An install that throws, rather than returning a failed result, is recorded where it
            // is awaited (InstallAsync); taking the command's errors here keeps them from reaching
            // ReactiveUI's default handler, which would end the Studio.
            driver.InstallExtensionCommand.ThrownExceptions.Subscribe(_ => { });
        }

        _drivers
            .Select(driver => driver.WhenAnyValue(x => x.IsInstalled, x => x.ShortVersionDesc))
            .Merge()
            .Subscribe(_ => UpdateState());

        InstallExtensionCommand = ReactiveCommand.CreateFromTask(InstallAsync);

        _ = Task.WhenAll(_drivers.Select(driver => driver.CheckIsExtensionInstalledAsync()));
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

    /// <summary>A line for each driver: its name and state, or why its last install failed.</summary>
    public string LongVersionDesc
    {
        get => _longVersionDesc;
        private set => this.RaiseAndSetIfChanged(ref _longVersionDesc, value);
    }

    /// <summary>Installs every driver, one after another.</summary>
    public ReactiveCommand<Unit, Unit> InstallExtensionCommand { get; }

    private async Task InstallAsync()
    {
        foreach (var driver in _drivers)
        {
            try
            {
                await driver.InstallExtensionCommand.Execute();
            }
            catch (Exception exception)
            {
                // Whatever the installer throws fails this driver only.
                _failures[driver.Type] = new InstallationResult(false, exception.GetBaseException().Message, null);
            }

            UpdateState();
        }
    }

    private void UpdateState()
    {
        IsInstalled = _drivers.Any(driver => driver.IsInstalled);
        ShortVersionDesc = IsInstalled
            ? UIElements.WebDriverManager_StatusInstalled
            : UIElements.WebDriverManager_StatusNotInstalled;
        LongVersionDesc = string.Join(
            Environment.NewLine,
            _drivers.Select(driver => $"{driver.Type.GetDisplayValue()}: "
                                     + (_failures.TryGetValue(driver.Type, out var failure) ? failure.Message : driver.ShortVersionDesc)));
    }
}
