/*
 * Shows one installable extension as an ExtensionPanel and drives it from an ExtensionViewModel.
 * The constructor loads the XAML and looks up the panel, then activation sets up one-way bindings
 * and a message-box handler. All of these are disposed when the view deactivates.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MsBox.Avalonia.Enums;
using PluginInstaller.Controls;
using PluginInstaller.InstallableExtension;
using PluginInstaller.Resources;
using PluginInstaller.ViewModels;
using ReactiveUI;
using PluginInstaller.Extensions;

namespace PluginInstaller.Views;

// Source MessageBox: https://github.com/AvaloniaCommunity/MsBox.Avalonia/blob/master/README.md#using-magic-system-with-interactions
public class ExtensionView : ReactiveUserControl<ExtensionViewModel>
{
  /// <summary>
  /// Stays null if the name scope has no element named "ExtensionPanel", and every binding below
  /// writes into it.
  /// </summary>
  internal ExtensionPanel? ExtensionPanel;

  public ExtensionView()
  {
    // Must run before activation so that ExtensionPanel is already found when the bindings attach.
    InitializeComponent();
    this.WhenActivated(d =>
    {
      // Bind the ExtensionPanel to the ViewModel
      this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IsInstalled)
          .DisposeWith(d);

      // The icon is recomputed only when IsInstalled changes, reading ViewModel.Type at that
      // moment, so a change of Type alone does not update it.
      this.OneWayBind(ViewModel, vm => vm.IsInstalled, v => v.ExtensionPanel.IconPath,
              isInstalled => MapIconPath(ViewModel.Type, isInstalled))
          .DisposeWith(d);

      // Any "Crx" text is removed from the enum name before it is inserted into the localized
      // title format.
      this.OneWayBind(ViewModel, vm => vm.Type, v => v.ExtensionPanel.Title,
              type => string.Format(UIElements.SettingsScreen_PlugginTitle, type.ToString().Replace("Crx", "")))
          .DisposeWith(d);

      this.OneWayBind(ViewModel, vm => vm.ShortVersionDesc, v => v.ExtensionPanel.ShortVersionDesc)
          .DisposeWith(d);

      this.OneWayBind(ViewModel, vm => vm.LongVersionDesc, v => v.ExtensionPanel.LongVersionDesc)
          .DisposeWith(d);

      this.OneWayBind(ViewModel, vm => vm.ForceShowLongVersionDesc, v => v.ExtensionPanel.ForceShowLongVersionDesc)
          .DisposeWith(d);

      this.OneWayBind(ViewModel, vm => vm.InstallExtensionCommand, v => v.ExtensionPanel.Command)
          .DisposeWith(d);

      // Handle the interactions, which are raised by the View Model
      this.BindInteraction(ViewModel, vm => vm.ShowMessageInteraction,
              HandleShowMessageAsync)
          .DisposeWith(d);
    });
  }

  /// <summary>
  /// With loadXaml false the XAML is not loaded, but the panel lookup still runs against whatever
  /// name scope exists.
  /// </summary>
  public void InitializeComponent(bool loadXaml = true)
  {
    if (loadXaml) AvaloniaXamlLoader.Load(this);
    ExtensionPanel = this.FindNameScope()?.Find<ExtensionPanel>("ExtensionPanel");
  }

  /// <summary>
  /// Pairs of installed and not-installed state choose a color or gray icon; Chrome and Edge share
  /// the Google icon on Windows and the Chromium icon elsewhere.
  /// </summary>
  private static string MapIconPath(ExtensionTypes type, bool isInstalled)
  {
    string iconName = (type, isInstalled) switch
                       {
                           (ExtensionTypes.Chrome, true) or (ExtensionTypes.Edge, true)
                               => OperatingSystem.IsWindows() ? "google_color.png" : "chromium_color.png",
                           (ExtensionTypes.Chrome, false) or (ExtensionTypes.Edge, false)
                               => OperatingSystem.IsWindows() ? "google_gray.png" : "chromium_gray.png",
                           (ExtensionTypes.Firefox, true) => "mozilla_color.png",
                           (ExtensionTypes.Firefox, false) => "mozilla_gray.png",
                           (ExtensionTypes.Yandex, true) => "yandex_color.png",
                           (ExtensionTypes.Yandex, false) => "yandex_gray.png",
                           (ExtensionTypes.CitrixClient, true) => "citrix_color.png",
                           (ExtensionTypes.CitrixClient, false) => "citrix_gray.png",
                           (ExtensionTypes.CitrixClient64, true) => "citrix_color.png",
                           (ExtensionTypes.CitrixClient64, false) => "citrix_gray.png",
                           (ExtensionTypes.Java, true) => "java_color.png",
                           (ExtensionTypes.Java, false) => "java_gray.png",
                           (ExtensionTypes.WindowsRdpClient, true) => "windows_rdp_color.png",
                           (ExtensionTypes.WindowsRdpClient, false) => "windows_rdp_gray.png",

                           _ => isInstalled ? string.Empty : string.Empty
                       };

    return $"avares://{nameof(PluginInstaller)}/Icons/{iconName}";
  }
  
  /// <summary>
  /// Null message or caption become empty strings before display.
  /// </summary>
  private async Task HandleShowMessageAsync(IInteractionContext<InstallationResult, Unit> context)
  {
    string message = context.Input.Message ?? "";
    string caption = context.Input.Caption ?? "";

    // A successful install shows a normal box, anything else an error box.
    if (context.Input.IsInstalled) await MessageBoxes.ShowAsync(this.GetWindow(), message, caption);
    else await MessageBoxes.ShowErrorAsync(this.GetWindow(), message, caption);

    // Setting the output completes the interaction, so the ViewModel's awaiting call resumes.
    context.SetOutput(Unit.Default);
  }
}
