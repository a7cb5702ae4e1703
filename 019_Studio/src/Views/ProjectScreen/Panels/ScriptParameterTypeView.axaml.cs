using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using BR.Logic;
using ReactiveUI;
using Studio.Extensions;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.TypeBrowser;
using UI.Assistive;
using UI.ViewModels.TypeBrowser;

namespace Studio.Views.ProjectScreen.Panels;

[ViewContract("ScriptParameterTypeView")]
public partial class ScriptParameterTypeView : ReactiveUserControl<Parameter>
{
    public ScriptParameterTypeView()
    {
        InitializeComponent();

        // Items come from the shared type list, so a type added by any instance appears in every
        // parameter's combobox.
        TypesComboBox.ItemsSource = TypesManager.AvailableTypes;

        this.WhenActivated(d =>
        {
            // The combobox holds list items and the view model holds the bare type; a type with no
            // matching item selects nothing.
            this.Bind(ViewModel, vm => vm.Type, v => v.TypesComboBox.SelectedItem,
                type => TypesManager.AvailableTypes.FirstOrDefault(ti => ti.Type == type),
                item => (item as TypeItem)?.Type)
                .DisposeWith(d);

            // ComboBox observable handling code is quite complicated.
            // Essentially, this is what happens:
            // Condition #1:
            //      User selects "+" in combobox ->
            //      > Selection immediately rolled back to the latest selected value
            //      > TypeBrowser opens
            // Condition #2:
            //      if a new type is created in TypeBrowser ->
            //      > the type gets added to main TypeListing
            //      > the type gets selected ->
            // 
            // if (Condition #2 Happened) then
            //      > Condition #2: The new type gets selected
            // else
            //      > Condition #1: The value in combobox is still intact

            object? lastSelectedItem = null;

            // Only a switch onto the "+" placeholder from an existing selection reacts here; the
            // first selection (nothing removed) is ignored, so opening the browser needs a prior
            // value.
            TypesComboBox
                .GetObservable(SelectingItemsControl.SelectionChangedEvent)
                .Where(e => e.AddedItems.Count > 0 && e.RemovedItems.Count > 0 
                                                   && e.AddedItems[0] == TypesManager.Placeholders.NewItem)
                .Do(e => lastSelectedItem = e.RemovedItems[0])
                .Do(e => e.Handled = true) // Roll back selection to the latest one (as if nothing happened)
                .Select(_ => new TypeBrowserViewModel(ScriptParametersPanelViewModel.AllTypes))
                .Select(viewModel =>
                {
                    var window = new TypeBrowserWindow { ViewModel = viewModel };
                    var dialogTask = window.ShowDialog(this.GetWindow());

                    // The dialog result is dropped; only the view model is passed on, since
                    // CreatedType is read from it once the window closes.
                    return dialogTask.ToObservable().Select(_ => viewModel);
                })
                .Switch()
                .Delay(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler) // Awaiting for graphic updates
                .Select(viewModel =>
                {
                    // FindType is tried before AddUserType so a type that is already listed is
                    // reused and no duplicate entry is added.
                    if (viewModel.CreatedType != null)
                    {
                        // Combobox might not update on time during this event loop turn
                        return (object?)(TypesManager.FindType(viewModel.CreatedType) ?? TypesManager.AddUserType(viewModel.CreatedType));
                    }

                    // With no type created, the item replaced by "+" is set back, so the combobox
                    // never keeps the placeholder selected.
                    return lastSelectedItem; // Roll back to last saved selected item if no new type was created in the type browser
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.TypesComboBox.SelectedItem)
                .DisposeWith(d);
        });
    }
}
