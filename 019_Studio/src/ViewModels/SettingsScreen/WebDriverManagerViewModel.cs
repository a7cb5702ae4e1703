namespace Studio.ViewModels.SettingsScreen;

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Threading;
using ConfigProvider.Web;
using Localization;
using PluginInstaller;
using PluginInstaller.ViewModels;
using ReactiveUI;
using SettingsScreen.Models;
using UI.Core;

public class WebDriverManagerViewModel : ViewModelBase
{
	public WebDriverManagerViewModel()
	{
		InstalledDrivers = new ObservableCollection<ExtensionViewModel>();
		WebDrivers = new ObservableCollection<ExtensionViewModel>();

		// Each new selection replaces all three commands, so their enabled state always follows
		// the driver currently picked; the null filter keeps the previous commands when the
		// selection clears.
		this.WhenAnyValue(v => v.SelectedDriver)
			.WhereNotNull()
			.Subscribe(
				selectedDriver =>
				{
					// Enabled only when the driver is installed and an update is available for it.
					Update = ReactiveCommand.Create(
						selectedDriver.UpdateDriver,
						selectedDriver.WhenAnyValue(v => v.IsInstalled, v => v.IsUpdateAvailable, (isInstalled, isUpdateAvailable) => isInstalled && isUpdateAvailable));
					Uninstall = ReactiveCommand.Create(
						selectedDriver.Uninstall,
						selectedDriver.WhenAnyValue(v => v.IsInstalled));
					Install = ReactiveCommand.Create(
						selectedDriver.Install,
						selectedDriver.WhenAnyValue(v => v.IsInstalled, isInstalled => !isInstalled));
				});

		// The null-forgiving access is reached only after the can-execute check has seen a
		// non-null selection with a non-empty installation directory.
		OpenDir = ReactiveCommand.Create(
			() => OpenInExplorer(SelectedDriver!.InstallationDirectory),
			this.WhenAnyValue(v => v.SelectedDriver, v => v.SelectedDriver!.InstallationDirectory, (selectedBrowser, installDir) => selectedBrowser != null && !string.IsNullOrEmpty(installDir)));

		// WebDrivers is reassigned here, so the collection created above is replaced, and the view
		// must watch the property rather than the instance.
		var extensionCreator = new WebDriverExtensionCreator();
		WebDrivers = extensionCreator.GetDrivers(ConfigurationManager.PlaywrigthtBinariesDir);
		// A driver's install result reaches the window through the manager's own interaction.
		foreach (var driver in WebDrivers)
		{
			driver.ShowMessageInteraction.RegisterHandler(async context => context.SetOutput(await ShowMessageInteraction.Handle(context.Input)));
		}
		// Last() throws if no drivers are found; setting the selection here fires the subscription
		// above, so Install, Uninstall and Update exist once construction ends.
		SelectedDriver = WebDrivers.Last();
	}

	/// <summary>
	/// Gets the list of installed driver extensions.
	/// </summary>
	/// <value>The list of installed driver extensions.</value>
	public ObservableCollection<ExtensionViewModel> InstalledDrivers { get; private set; }

	/// <summary>
	/// Gets the list of available web drivers.
	/// </summary>
	/// <value>The list of available web drivers.</value>
	public ObservableCollection<ExtensionViewModel> WebDrivers { get; private set; }

	/// <summary>
	/// Gets the currently selected driver extension.
	/// </summary>
	/// <value>The currently selected driver extension, or <c>null</c> if none is selected.</value>
	private ExtensionViewModel? selectedDriver;

	public ExtensionViewModel? SelectedDriver
	{
		get => selectedDriver;
		private set => this.RaiseAndSetIfChanged(ref selectedDriver, value);
	}

	private ReactiveCommand<Unit, Unit>? install;

	private ReactiveCommand<Unit, Unit>? uninstall;

	private ReactiveCommand<Unit, Unit>? update;

	/// <summary>
	/// Gets the command to install the selected browser.
	/// </summary>
	/// <value>The command to install the selected browser.</value>
    public ReactiveCommand<Unit, Unit>? Install
    {
        get => install;
        private set => this.RaiseAndSetIfChanged(ref install, value);
    }

	/// <summary>
	/// Gets the command to uninstall the selected browser.
	/// </summary>
	/// <value>The command to uninstall the selected browser.</value>
    public ReactiveCommand<Unit, Unit>? Uninstall
    {
        get => uninstall;
        private set => this.RaiseAndSetIfChanged(ref uninstall, value);
    }

    public ReactiveCommand<Unit, Unit>? Update
    {
        get => update;
        private set => this.RaiseAndSetIfChanged(ref update, value);
    }

	/// <summary>
	/// Gets the command to open the installation directory of the selected browser.
	/// </summary>
	/// <value>The command to open the installation directory.</value>
	public ReactiveCommand<Unit, Unit> OpenDir { get; private set; } = null!;

	/// <summary>
	/// Carries an installation result to the view, which picks an info or error message box from
	/// it.
	/// </summary>
	public Interaction<PluginInstaller.InstallableExtension.InstallationResult, Unit> ShowMessageInteraction { get; } = new();
}
