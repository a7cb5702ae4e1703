using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Views.ProjectScreen.Panels
{
    /// <summary>
    /// The search results panel: the text looked for, the steps and the parameters found, each in its
    /// list; a double click on a row, or its "Go to", shows it, and the update button searches again.
    /// </summary>
    public partial class SearchResultPanelView : ReactiveUserControl<SearchResultViewModel>
    {
        public SearchResultPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.SearchText, v => v.searchTextBlock.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Steps, v => v.stepsDataGrid.ItemsSource).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.parametersDataGrid.ItemsSource).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedStep, v => v.stepsDataGrid.SelectedItem).DisposeWith(d);
                this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.parametersDataGrid.SelectedItem).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.Update, v => v.updateButton).DisposeWith(d);

                // Only a double click on a row's cell goes to it, not one on the header.
                OnRowActivated(stepsDataGrid, stepsGoToMenuItem)
                    .Subscribe(_ => ViewModel?.SelectedStep?.NavigateToStep.Execute().Subscribe())
                    .DisposeWith(d);
                OnRowActivated(parametersDataGrid, parametersGoToMenuItem)
                    .Subscribe(_ => ViewModel?.SelectedParameter?.NavigateToParameter.Execute().Subscribe())
                    .DisposeWith(d);
            });
        }

        private static IObservable<Unit> OnRowActivated(DataGrid grid, MenuItem goTo)
            => grid.GetObservable(DoubleTappedEvent)
                   .Where(args => args.Source is Visual v && v.GetVisualAncestors().OfType<DataGridCell>().Any())
                   .Select(_ => Unit.Default)
                   .Merge(goTo.GetObservable(MenuItem.ClickEvent).Select(_ => Unit.Default));
    }
}
