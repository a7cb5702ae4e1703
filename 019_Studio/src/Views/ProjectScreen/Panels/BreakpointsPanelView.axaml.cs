using System.Reactive.Disposables;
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

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Breakpoints, v => v.breakpointsDataGrid.ItemsSource)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.RemoveAll, v => v.removeAllButton)
                    .DisposeWith(d);
            });
        }
    }
}
