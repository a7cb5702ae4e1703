using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using ReactiveUI;
using Studio.ViewModels;

namespace Studio.Views;

/// <summary>
/// The Studio's main window: its toolbar and the screen the view model's router shows.
/// </summary>
public partial class MainWindow : ReactiveWindow<MainViewModel>
{
    private bool _confirmedExit;

    public MainWindow()
    {
        InitializeComponent();
        Title = App.Title;
        // Changed documents are saved, left or kept open as the user answers; the window closes
        // once the answer lets it.
        Closing += async (_, e) =>
        {
            if (_confirmedExit || ViewModel is null || !ViewModel.ProjectScreen.ScriptDocuments.Any(d => d.IsDirty))
            {
                return;
            }

            e.Cancel = true;
            if (await ViewModel.ProjectScreen.ConfirmExitAsync())
            {
                _confirmedExit = true;
                Dispatcher.UIThread.Post(Close);
            }
        };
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
