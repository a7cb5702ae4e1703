using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    /// <summary>The watch panel: expressions and their values in the paused run; a new one is typed above them.</summary>
    public partial class WatchPanelView : ReactiveUserControl<WatchPanelViewModel>
    {
        public WatchPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Items, v => v.itemsDataGrid.ItemsSource)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.NewExpression, v => v.expressionTextBox.Text)
                    .DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.AddItem, v => v.addItemButton)
                    .DisposeWith(d);
            });
        }
    }
}
