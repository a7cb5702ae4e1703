using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using PluginInstaller.ViewModels;

namespace PluginInstaller.Views;

/// <summary>The window of extension panels; each panel is an <see cref="ExtensionView"/> of one extension.</summary>
public class MainWindow : ReactiveWindow<MainWindowViewModel>
{
  public MainWindow()
  {
    AvaloniaXamlLoader.Load(this);
  }
}
