using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    /// <summary>The log panel: the lines of the runs, each with the number of the step that logged it.</summary>
    public partial class LogPanelView : ReactiveUserControl<LogPanelViewModel>
    {
        public LogPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // A double click on a row shows its step.
                logDataGrid.GetObservable(DoubleTappedEvent)
                    .Select(_ => (logDataGrid.SelectedItem as LogItemViewModel)?.Step)
                    .WhereNotNull()
                    .Subscribe(step => ViewModel?.NavigateToStep?.Execute(step).Subscribe())
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Items, v => v.logDataGrid.ItemsSource)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.Clear, v => v.clearButton)
                    .DisposeWith(d);
            });
        }
    }
}
