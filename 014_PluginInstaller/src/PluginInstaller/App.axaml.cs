using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using EvvivioRpa.Helpers.Extensions;
using PluginInstaller.Services;
using PluginInstaller.ViewModels;
using PluginInstaller.Views;
using Splat;

namespace PluginInstaller;

// Source: https://www.reactiveui.net/docs/getting-started/installation/dependency-resolver/
public class App : Application
{
  public override void Initialize()
  {
    AvaloniaXamlLoader.Load(this);

    // Only register the ProcessFunction when we are running as a desktop app.
    if(ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime) return;

    // Registration goes into Splat's mutable locator. Initialize runs before
    // OnFrameworkInitializationCompleted, so these functions exist before the main window and its
    // view model are created.
    var resolver = (IMutableDependencyResolver)Locator.CurrentMutable;
    resolver.RegisterProcessFunctions();
  }

  public override void OnFrameworkInitializationCompleted()
  {
    // The main window of the application uses the Desktop Lifetime.
    if(ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
    {
      // Remarks: The avalonia template lets the Avalonia framework create the ViewModel here.
      //          We rather want to create the ViewModel ourselves.
      var mainWindow = new MainWindow();
      mainWindow.ViewModel = new MainWindowViewModel();

      desktop.MainWindow = mainWindow;
    }
    
    base.OnFrameworkInitializationCompleted();
  }
}
