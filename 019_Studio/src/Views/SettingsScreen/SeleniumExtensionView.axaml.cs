/*
 * Shows the Selenium web-driver entry in the settings screen, using the same extension panel as
 * the browser views. Property changes are watched with WhenAnyValue and moved onto the main thread
 * before being assigned to the panel. This lets view-model updates raised on other threads reach
 * the UI. All subscriptions belong to the activation scope.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CodeContractor;
using DynamicData;
using ReactiveUI;
using Studio.Controls;
using Studio.Extensions;
using Studio.Settings;
using Studio.ViewModels.SettingsScreen;

namespace Studio.Views.SettingsScreen;

public partial class SeleniumExtensionView : ReactiveUserControl<SeleniumExtensionProviderViewModel>
{
    /// <summary>
    /// Same panel bindings as the browser extension view, but title and ForceShowLongVersionDesc
    /// are fixed in markup, and there is no message interaction: the panel opens the web-driver
    /// manager, which shows the results.
    /// </summary>
    public SeleniumExtensionView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // IsInstalled drives two subscriptions, the panel state and the icon, which each
            // observe the same property separately.
            this.WhenAnyValue(v => v.ViewModel!.IsInstalled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.IsInstalled)
                .DisposeWith(d);
            
            this.WhenAnyValue(v => v.ViewModel!.IsInstalled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(isInstalled => MapIconPath(isInstalled))
                .BindTo(this, v => v.ExtensionPanel.IconPath)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ViewModel!.ShortVersionDesc)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.ShortVersionDesc)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ViewModel!.LongVersionDesc)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.ExtensionPanel.LongVersionDesc)
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command)
                .DisposeWith(d);

            // The panel opens the web-driver manager over the Studio's window.
            this.BindInteraction(ViewModel, vm => vm.ShowWebDriverManager, async context =>
                {
                    // Awaiting the modal dialog delays the interaction's output until the manager
                    // window closes. This assumes the view is attached to a window when the
                    // command fires.
                    await new WebDriverManagerWindow().ShowDialog(this.GetWindow()!);
                    context.SetOutput(System.Reactive.Unit.Default);
                })
                .DisposeWith(d);
        });
    }
    
    /// <summary>
    /// Only the install state matters here. For example, true gives selenium_color.png and false
    /// gives selenium_gray.png.
    /// </summary>
    private static string MapIconPath(bool isInstalled) => $"avares://Studio/Assets/Icons/{(isInstalled ? "selenium_color.png" : "selenium_gray.png")}";
}
