/*
 * Keeps the error panel's data grid and its two filter checkboxes in step with the view model
 * while the view is active, and turns double-clicks on grid cells into a navigation command. Every
 * binding and subscription is created inside WhenActivated and added to its disposable, so all are
 * released when the view deactivates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using ReactiveUI;
using Studio.Converters;
using Studio.ViewModels.ProjectScreen.Panels;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Panels
{
    public partial class ErrorPanelView : ReactiveUserControl<ErrorPanelViewModel>
    {
        public ErrorPanelView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Exceptions, v => v.errorDataGrid.ItemsSource)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.errorDataGrid.SelectedItem)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.ShowErrors, v => v.errorsIsVisible.IsChecked)
                    .DisposeWith(d);

                this.Bind(ViewModel, vm => vm.ShowWarnings, v => v.warningsIsVisible.IsChecked)
                    .DisposeWith(d);

                // A double-tap counts only when its source sits inside a DataGridCell, so
                // double-clicking a header or an empty area does nothing. The command is read from
                // the currently selected item, which the two-way SelectedItem binding above keeps
                // up to date.
                errorDataGrid.GetObservable(InputElement.DoubleTappedEvent)
                    .Where(args => args.Source is Visual v && v.GetVisualAncestors().OfType<DataGridCell>().Any())
                    .Select(_ => Unit.Default)
                    .InvokeCommand(this, x => x.ViewModel.SelectedItem.NavigateToStep)
                    .DisposeWith(d);
            });
        }
    }
}
