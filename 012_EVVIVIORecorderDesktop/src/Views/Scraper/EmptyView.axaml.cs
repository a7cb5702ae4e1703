using Avalonia.ReactiveUI;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using ReactiveUI;
using System.Reactive.Disposables;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>The scraper before anything is selected: web or desktop, and the start of the selection.</summary>
public partial class EmptyView : ReactiveUserControl<EmptyViewModel>
{
    public EmptyView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // The two radio buttons are one choice: desktop is "not web".
            this.Bind(ViewModel, vm => vm.UseWebProvider, v => v.webProviderRadioButton.IsChecked,
                    useWeb => useWeb, isChecked => isChecked == true)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.UseWebProvider, v => v.desktopProviderRadioButton.IsChecked,
                    useWeb => !useWeb, isChecked => isChecked != true)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.IsWebAvailable, v => v.webProviderRadioButton.IsEnabled).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsDesktopAvailable, v => v.desktopProviderRadioButton.IsEnabled).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.StartSelectionCommand, v => v.startSelectionButton).DisposeWith(d);
        });
    }
}
