/*
 * Backs the main installer window with one ExtensionViewModel per supported extension type, plus
 * two behaviours that span all of them. The constructor builds the models and binds the Chrome
 * slot to either the plain or the CRX model according to UseCrx. It then runs a command once that
 * asks every exposed model whether its extension is installed. IsInstalling is fed from the
 * IsExecuting streams of the fourteen install commands. The check finds models by reflection, so a
 * model is included only when it is exposed as a public property of type ExtensionViewModel.
 */
namespace PluginInstaller.ViewModels
{
	using System.Collections.Generic;
    using System.Linq;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Threading.Tasks;

	using InstallableExtension;

	using ReactiveUI;
	using ReactiveUI.SourceGenerators;

	public partial class MainWindowViewModel : ReactiveObject
	{
		public MainWindowViewModel()
		{
			// Two Chrome models exist, but only one is exposed at a time through
			// GoogleChromeExtensionVM; these locals are reachable only through the UseCrx binding
			// below.
			var chrome = new ExtensionViewModel(ExtensionTypes.Chrome);
			var chromeCrx = new ExtensionViewModel(ExtensionTypes.ChromeCrx);
			
			MozillaFirefoxExtensionVM = new ExtensionViewModel(ExtensionTypes.Firefox);
			YandexBrowserExtensionVM = new ExtensionViewModel(ExtensionTypes.Yandex);
			JavaExtensionVM = new ExtensionViewModel(ExtensionTypes.Java);
			SeleniumEdgeChromiunExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumEdgeChromium);
			SeleniumEdgeExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumEdge);
			SeleniumGoogleChromeExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumChrome);
			SeleniumInternetExplorerExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumInternetExplorer);
			SeleniumMozillaFirefoxExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumFirefox);
			SeleniumOperaExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumOpera);
			SeleniumYandexExtensionVM = new ExtensionViewModel(ExtensionTypes.SeleniumYandex);
			WindowsRdpExtensionVM = new ExtensionViewModel(ExtensionTypes.RemoteDesktop);
			CitrixExtensionVM = new ExtensionViewModel(ExtensionTypes.CitrixWorkspace);
			CitrixRemoteExecutorExtensionVM = new ExtensionViewModel(ExtensionTypes.CitrixRemoteExecutor);

			// WhenAnyValue emits the current UseCrx at once, so GoogleChromeExtensionVM gets the
			// plain chrome model right here, before the first check, and is swapped whenever UseCrx
			// changes. Both models live for the whole window, so each keeps its own state across
			// switches.
			this.WhenAnyValue(x => x.UseCrx).Select(isCrx => isCrx ? chromeCrx : chrome).BindTo(this, x => x.GoogleChromeExtensionVM);

			// Observable.Return emits a single value and completes, so InvokeCommand runs the
			// installed-state check once at startup; any later check needs another execution of
			// the command.
			CheckInstalledExtensionsCommand = ReactiveCommand.CreateFromTask(CheckInstalledExtensionsAsync);
			Observable.Return(Unit.Default).InvokeCommand(CheckInstalledExtensionsCommand);

			IsInstallingBinding();
		}

		[Reactive]	
		public partial ExtensionViewModel GoogleChromeExtensionVM { get; internal set; }

		public ExtensionViewModel MozillaFirefoxExtensionVM { get; }

		public ExtensionViewModel YandexBrowserExtensionVM { get; }

		public ExtensionViewModel JavaExtensionVM { get; }

		public ExtensionViewModel SeleniumGoogleChromeExtensionVM { get; }
		
		public ExtensionViewModel SeleniumMozillaFirefoxExtensionVM { get; }

		public ExtensionViewModel SeleniumYandexExtensionVM { get; }

		public ExtensionViewModel SeleniumEdgeChromiunExtensionVM { get; }

		public ExtensionViewModel SeleniumEdgeExtensionVM { get; }

		public ExtensionViewModel SeleniumInternetExplorerExtensionVM { get; }

		public ExtensionViewModel SeleniumOperaExtensionVM { get; }

		public ExtensionViewModel WindowsRdpExtensionVM { get; }

		public ExtensionViewModel CitrixExtensionVM { get; }

		public ExtensionViewModel CitrixRemoteExecutorExtensionVM { get; }

		public ReactiveCommand<Unit, Unit> CheckInstalledExtensionsCommand { get; }

		[Reactive]
		public partial bool IsInstalling { get; set; }

		[Reactive]
		public partial bool UseCrx { get; set; }

		/// <summary>
		/// The per-extension checks run concurrently, and the returned task completes when all of
		/// them have; a fault in any check faults this task and therefore the command.
		/// </summary>
		private Task CheckInstalledExtensionsAsync()
		{
			return Task.WhenAll(GetExtensionCheckInstallTasks());
		}

		private void IsInstallingBinding()
		{
			// WhenAnyObservable follows the whole property path, so when UseCrx swaps the Chrome
			// model, the subscription moves to the new model's command. Merge passes each
			// IsExecuting value on as it arrives, so IsInstalling takes the most recent value
			// emitted by any command. DistinctUntilChanged drops repeats, such as the initial
			// false values from the fourteen streams.
			Observable
				.Merge(
					this.WhenAnyObservable(x => x.GoogleChromeExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.MozillaFirefoxExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.YandexBrowserExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.JavaExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumEdgeChromiunExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumEdgeExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumGoogleChromeExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumInternetExplorerExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumMozillaFirefoxExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumOperaExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.SeleniumYandexExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.WindowsRdpExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.CitrixExtensionVM.InstallExtensionCommand.IsExecuting),
					this.WhenAnyObservable(x => x.CitrixRemoteExecutorExtensionVM.InstallExtensionCommand.IsExecuting))
				.DistinctUntilChanged()
				.BindTo(this, x => x.IsInstalling);
		}

		/// <summary>
		/// This is a lazy iterator: nothing is read until Task.WhenAll enumerates it, and each
		/// enumeration starts a fresh set of checks.
		/// </summary>
		private IEnumerable<Task> GetExtensionCheckInstallTasks()
		{
			// Only an exact property type match counts, so this finds the fourteen model
			// properties, including the Chrome slot with whichever model UseCrx has placed there;
			// the other Chrome model is not checked.
			var extensions = GetType()
				.GetProperties()
				.Where(x => x.PropertyType == typeof(ExtensionViewModel))
				.Select(x => x.GetValue(this));
			
			foreach (var extension in extensions)
			{
				// The pattern match skips any property whose value is null.
				if (extension is ExtensionViewModel vm)
				{
					yield return vm.CheckIsExtensionInstalledAsync();
				}
			}
		}
	}
}
