/*
 * Code-behind for a breakpoints panel whose controls come from markup. On activation it fills the
 * grid from Breakpoints, binds the remove-all button, and turns double taps into NavigateToStep
 * calls.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    /// <summary>The breakpoints panel: the steps of the open scripts that have a breakpoint.</summary>
    public partial class BreakpointsPanelView : ReactiveUserControl<BreakpointsPanelViewModel>
    {
        public BreakpointsPanelView()
        {
            InitializeComponent();

            // A double tap reads the grid's current selection and skips rows whose step is null.
            // The null-conditional calls skip the call when there is no view model or command.
            this.WhenActivated(d =>
            {
                // A double click on a row shows its step.
                breakpointsDataGrid.GetObservable(DoubleTappedEvent)
                    .Select(_ => (breakpointsDataGrid.SelectedItem as BreakpointViewModel)?.Step)
                    .WhereNotNull()
                    .Subscribe(step => ViewModel?.NavigateToStep?.Execute(step).Subscribe())
                    .DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.Breakpoints, v => v.breakpointsDataGrid.ItemsSource)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.RemoveAll, v => v.removeAllButton)
                    .DisposeWith(d);
            });
        }
    }
}
