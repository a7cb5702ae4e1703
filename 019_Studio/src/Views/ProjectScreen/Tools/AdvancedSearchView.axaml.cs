/*
 * Window for setting search options, closed with a boolean result. While active, its checkboxes,
 * search text and two area selectors are kept in sync with the view model. Each area selector is
 * visible only while its matching checkbox flag is on. Running StartSearch closes the window with
 * true, the cancel button closes it with false, and on load the window comes forward and focuses
 * the search text.
 */
using System;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class AdvancedSearchView : ReactiveWindow<AdvancedSearchViewModel>
    {
        public AdvancedSearchView()
        {
            InitializeComponent();
            // Every binding and subscription below is added to d, so all are disposed together
            // when the window deactivates.
            this.WhenActivated(d =>
            {
                this.Bind(ViewModel,
                        vm => vm.IsRegex,
                        v => v.isRegexCheckBox.IsChecked)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.IgnoreCase,
                        v => v.ignoreCaseCheckBox.IsChecked)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.IsSearchInSteps,
                        v => v.searchInStepsCheckBox.IsChecked)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                        vm => vm.IsSearchInSteps,
                        v => v.StepSearchArea.IsVisible)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.IsSearchInParametrs,
                        v => v.searchInParametersCheckBox.IsChecked)
                    .DisposeWith(d);

                this.OneWayBind(ViewModel,
                        vm => vm.IsSearchInParametrs,
                        v => v.ParameterSearchArea.IsVisible)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.TextSearch,
                        v => v.SearchText.Text)
                .DisposeWith(d);

                this.BindCommand(
                    ViewModel,
                    vm => vm.StartSearch,
                    v => v.startSearchButton)
                .DisposeWith(d);

                // WhenAnyObservable subscribes to the values StartSearch emits when it runs, not
                // to button clicks, and it follows a replaced ViewModel or command. Search values
                // become true and cancel clicks become false, and either one is passed to Close as
                // the result.
                Observable.Merge(this.WhenAnyObservable(v => v.ViewModel.StartSearch)
                                         .Select(_ => true),
                                         cancelButton.GetObservable(Button.ClickEvent).Select(_ => false))
                    .Subscribe(dialogResult => Close(dialogResult))
                    .DisposeWith(d);

                // Both selectors take items from the same SearchAreas collection, but each writes
                // its selection to a separate view model property.
                this.OneWayBind(
                        ViewModel,
                        vm => vm.SearchAreas,
                        v => v.StepSearchArea.ItemsSource)
                    .DisposeWith(d);

                this.Bind(ViewModel,
                        vm => vm.StepSearchArea,
                        v => v.StepSearchArea.SelectedItem)
                    .DisposeWith(d);

                this.OneWayBind(
                         ViewModel,
                         vm => vm.SearchAreas,
                         v => v.ParameterSearchArea.ItemsSource)
                     .DisposeWith(d);

                this.Bind(ViewModel,
                          vm => vm.ParameterSearchArea,
                          v => v.ParameterSearchArea.SelectedItem)
                      .DisposeWith(d);

                // WhenAnyValue emits the current IsLoaded at once and again on every change, and
                // the value is ignored. So Activate and Focus run each time, whether or not the
                // window is loaded yet.
                this.WhenAnyValue(x => x.IsLoaded)
                    .Subscribe(_ =>
                    {
                        Activate();
                        SearchText.Focus();
                    })
                    .DisposeWith(d);
            });
        }
    }
}
