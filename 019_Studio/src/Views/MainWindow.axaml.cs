using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels;

namespace Studio.Views;

/// <summary>
/// The Studio's main window: its toolbar and the screen the view model's router shows.
/// </summary>
public partial class MainWindow : ReactiveWindow<MainViewModel>
{
    public MainWindow()
    {
        InitializeComponent();
        Title = App.Title;
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.Router, v => v.screenHost.Router).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen.CreateFile, v => v.newButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen.OpenFiles, v => v.openButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen.SaveDocument, v => v.saveButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ProjectScreen.SaveDocumentAs, v => v.saveAsButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowSettingsCommand, v => v.settingsButton).DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.ShowAboutCommand, v => v.aboutButton).DisposeWith(disposables);
        });
    }
}
