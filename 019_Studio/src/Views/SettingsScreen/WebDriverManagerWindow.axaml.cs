/*
 * Lets the user pick a web driver from a combo box, then install, update or uninstall it or open
 * its folder, with a busy indicator and result dialogs. The window creates its own
 * WebDriverManagerViewModel and binds its controls to it each time it activates. Every
 * subscription is tied to that activation's disposable, so it ends when the window deactivates.
 * The view model replaces its Install, Update and Uninstall commands whenever the selection
 * changes, so the window follows those properties instead of holding one fixed command.
 */
namespace Studio.Views.SettingsScreen;

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Reactive;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Localization;
using MsBox.Avalonia.Enums;
using ReactiveUI;
using Studio.Interactions;
using Studio.ViewModels.SettingsScreen;
using UI.Core;

public partial class WebDriverManagerWindow : ReactiveWindow<WebDriverManagerViewModel>
{
	public WebDriverManagerWindow()
	{
		InitializeComponent();
		ViewModel = new WebDriverManagerViewModel();
		this.WhenActivated(d =>
		{
			this
				.WhenAnyValue(v => v.ViewModel!.WebDrivers)
				.Subscribe(itemsForDisplay => BrowserListCombobox.ItemsSource = itemsForDisplay)
				.DisposeWith(d);
			// Two-way binding: picking an item sets SelectedDriver, and that change makes the view
			// model build new commands for the chosen driver.
			this
				.Bind(this.ViewModel, v => v.SelectedDriver, v => v.BrowserListCombobox.SelectedItem)
				.DisposeWith(d);
			this
				.WhenAnyValue(v => v.ViewModel!.SelectedDriver!.IsInstalled)
				.Subscribe(isInstalled =>
				{
					DriverInstallInfoTextBlock.Text = isInstalled
						 ? UIElements.WebDriverManager_StatusInstalled
						 : UIElements.WebDriverManager_StatusNotInstalled;
					DriverInstallInfoTextBlock.UpdateLayout();
				})
				.DisposeWith(d);

			// WhenAnyObservable subscribes again when a command instance is replaced, so the
			// indicator follows the commands of the current driver. It stays busy while either
			// command is running.
			this.WhenAnyObservable(v => v.ViewModel!.Install!.IsExecuting)
				.CombineLatest(this.WhenAnyObservable(v => v.ViewModel!.Update!.IsExecuting), (isInstalling, isUpdating) => isInstalling || isUpdating)
				.BindTo(this, v => v.InstallIndicator.IsBusy)
				.DisposeWith(d);

			// Only the start of execution sets this text; when the command finishes, the text is
			// left unchanged.
			this.WhenAnyObservable(v => v.ViewModel!.Update!.IsExecuting)
				.Where(isExecuting => isExecuting)
				.Select(_ => UIElements.WebDriverManager_UpdatingDriver)
				.BindTo(this, v => v.busyIndicatorTextBlock.Text)
				.DisposeWith(d);
			this.WhenAnyObservable(v => v.ViewModel!.Install!.IsExecuting)
				.Where(isExecuting => isExecuting)
				.Select(_ => UIElements.WebDriverManager_InstallingDriver)
				.BindTo(this, v => v.busyIndicatorTextBlock.Text)
				.DisposeWith(d);


			this
				.BindCommand(this.ViewModel, vm => vm.Install, v => v.InstallButton)
				.DisposeWith(d);

			this
				.BindCommand(this.ViewModel, vm => vm.Update, v => v.UpdateButton)
				.DisposeWith(d);

			this
				.BindCommand(this.ViewModel, vm => vm.Uninstall, v => v.UninstallButton)
				.DisposeWith(d);

			this
				.BindCommand(this.ViewModel, vm => vm.OpenDir, v => v.OpenDirButton)
				.DisposeWith(d);

			this.BindInteraction(
			this.ViewModel!,
			vm => vm.ShowMessageInteraction,
			context => Observable.Start(
				() =>
				{
					var message = context.Input.Message ?? string.Empty;
					var caption = context.Input.Caption ?? string.Empty;
					if (context.Input.IsInstalled)
					{
						// The dialog task is discarded, so the output is set at once and the
						// driver's call does not wait for the user to close the box.
						_ = MessageBoxes.ShowAsync(this.GetWindow(), message, caption, MsBox.Avalonia.Enums.ButtonEnum.Ok);
					}
					else
					{
						_ = MessageBoxes.ShowErrorAsync(this.GetWindow(), message, caption);
					}
					context.SetOutput(Unit.Default);
				},
				RxApp.MainThreadScheduler))
			.DisposeWith(d);

			// Unlike the handler above, this one sets its output only after the message box
			// closes. It is removed when the window deactivates.
			MessageInteractions.Error.RegisterHandler(
					context => Observable.Do(
						Observable.Select(
							Observable.SubscribeOn(
								Observable.FromAsync(() =>
									MessageBoxes.ShowAsync(
										this,
										string.Format(UIElements.WebDriverManager_InstallErrorFormat, context.Input.Message),
										UIElements.WebDriverManager_InstallErrorTitle,
										MsBox.Avalonia.Enums.ButtonEnum.Ok)
									),
								RxApp.MainThreadScheduler),
							_ => Unit.Default),
						context.SetOutput))
				.DisposeWith(d);

			this.GetObservable(KeyDownEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
				.Where(e => e.Key == Key.Escape)
				.Do(e => e.Handled = true)
				.Subscribe(_ => Close())
				.DisposeWith(d);

			CloseButton.GetObservable(Button.ClickEvent, RoutingStrategies.Direct | RoutingStrategies.Bubble)
				.Do(e => e.Handled = true)
				.Subscribe(_ => Close())
				.DisposeWith(d);
		});
	}
}
