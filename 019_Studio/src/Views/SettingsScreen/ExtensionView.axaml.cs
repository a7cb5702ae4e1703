/*
 * Shows the install state of one browser extension in the settings screen and relays the view
 * model's result messages to the user. While the view is active, the constructor binds view-model
 * properties to the embedded extension panel. The icon and title are worked out from the extension
 * type by two static maps. All bindings are tied to the activation scope, so they are dropped when
 * the view deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia.Enums;
using OperatingSystem = System.OperatingSystem;
using ReactiveUI;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using Studio.Controls;
using Studio.ViewModels.SettingsScreen;

namespace Studio.Views.SettingsScreen;

public partial class ExtensionView : ReactiveUserControl<ExtensionViewModel>
{
    public ExtensionView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // The same IsInstalled value feeds both the panel's state and its icon, so the two
            // stay in step.
            this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IsInstalled )
                .DisposeWith(d);
            
            // The icon is recomputed only when IsInstalled changes. Type is read from the current
            // ViewModel at that moment, so a later change to Type alone does not refresh the icon.
            this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IconPath,
                    isInstalled => MapIconPath(ViewModel!.Type, isInstalled))
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.Type, v => v.ExtensionPanel.Title, MapTitle)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ShortVersionDesc,
                    v => v.ExtensionPanel.ShortVersionDesc)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.LongVersionDesc,
                    v => v.ExtensionPanel.LongVersionDesc)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.ForceShowLongVersionDesc,
                    v => v.ExtensionPanel.ForceShowLongVersionDesc)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command)
                .DisposeWith(d);
            
            // The interaction runs on the main thread scheduler because it opens message boxes
            // over the view's window.
            this.BindInteraction(ViewModel, vm => vm.ShowMessageInteraction,
                    context => Observable
                        .Start(() =>
                        {
                            // A null message or caption is shown as an empty string rather than
                            // passed on as null.
                            var message = context.Input.Message ?? "";
                            var caption = context.Input.Caption ?? "";
                            // IsInstalled in the input picks the box style: an installed extension
                            // gets a plain box with an OK button, and anything else gets an error
                            // box.
                            if (context.Input.IsInstalled)
                            {
                                MessageBoxes.ShowAsync(
                                    this.GetWindow(),
                                    message,
                                    caption,
                                    ButtonEnum.Ok);
                            }
                            else
                            {
                                MessageBoxes.ShowErrorAsync(
                                    this.GetWindow(),
                                    message,
                                    caption);
                            }
                            // The output is set right after the show call returns, which completes
                            // the interaction for the view model.
                            context.SetOutput(Unit.Default);
                        }, RxApp.MainThreadScheduler))
                .DisposeWith(d);
        });
    }
    
    /// <summary>
    /// Maps each extension type and install state to an avares asset URI. For example, Chrome that
    /// is installed gives chrome_color.png on Windows and chromium_color.png on other systems. Any
    /// type not listed gives an empty string.
    /// </summary>
    private static string MapIconPath(ExtensionTypes type, bool isInstalled) =>
    (type, isInstalled) switch
    {
        (ExtensionTypes.Chrome,   false) => "avares://Studio/Assets/Icons/chromium_gray.png",
        (ExtensionTypes.Chrome,    true) => $"avares://Studio/Assets/Icons/{ (OperatingSystem.IsWindows() ? "chrome_color.png" : "chromium_color.png") }",
        (ExtensionTypes.Firefox,  false) => "avares://Studio/Assets/Icons/mozilla_gray.png",
        (ExtensionTypes.Firefox,   true) => "avares://Studio/Assets/Icons/mozilla_color.png",
        (ExtensionTypes.Yandex,   false) => "avares://Studio/Assets/Icons/yandex_gray.png",
        (ExtensionTypes.Yandex,    true) => "avares://Studio/Assets/Icons/yandex_color.png",
        _                                => null
    } ?? string.Empty;
    
    /// <summary>
    /// Chrome is titled as Chrome on Windows and as Chromium elsewhere, matching its icon. Types
    /// not listed give null.
    /// </summary>
    private static string MapTitle(ExtensionTypes type) =>
        type switch
        {
            ExtensionTypes.Chrome  => OperatingSystem.IsWindows() ? Localization.UIElements.SettingsScreen_ChromeExtensionStackPanel : Localization.UIElements.SettingsScreen_ChromiumExtensionStackPanel,
            ExtensionTypes.Firefox => Localization.UIElements.SettingsScreen_FirefoxExtensionStackPanel,
            ExtensionTypes.Yandex  => Localization.UIElements.SettingsScreen_YandexExtensionStackPanel,
            _                      => null
        };
    
}
