/*
 * Displays the view model's variables in a data grid and keeps them in sync with it while the view
 * is active. Selection syncs both ways, and the rename menu item runs the view model's rename
 * command. The view model's rename interaction is answered by opening a modal dialog whose boolean
 * result goes back to the caller. All bindings are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Extensions;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;

namespace Studio.Views.ProjectScreen.Panels;

public partial class ScriptVariablesPanelView : ReactiveUserControl<VariablesPanelViewModel>
{
    public ScriptVariablesPanelView()
    {
        InitializeComponent();
        
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Variables, v => v.variablesDataGrid.ItemsSource)
                .DisposeWith(d);
            
            // Only the count is watched, so the grid re-lays out when rows are added or removed
            // but not when an existing row changes.
            this.WhenAnyValue(x => x.ViewModel.Variables.Count)
                .Subscribe(_ => variablesDataGrid.UpdateLayout())
                .DisposeWith(d);
            
            this.OneWayBind(ViewModel, vm => vm.IsContextDisabled, v => v.toggleableViewHostContent.IsSecondaryContentActive)
                .DisposeWith(d);
            
            // Two-way binding, so choosing a grid row updates SelectedArgument and setting it from
            // code moves the grid selection.
            this.Bind(ViewModel, vm => vm.SelectedArgument, v => v.variablesDataGrid.SelectedItem)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.RenameVariableCommand, v => v.renameMenuItem)
                .DisposeWith(d);
            
            this.BindInteraction(ViewModel, vm => vm.ShowVariableRenameDialog, RenameVariableDialogHandler)
                .DisposeWith(d);
        });
    }
    
    private IObservable<Unit> RenameVariableDialogHandler(IInteractionContext<RenameVariableViewModel, bool> interaction)
    {
        // Running on the main thread scheduler makes the dialog window get created on the UI
        // thread.
        return Observable.FromAsync(async () =>
        {
            var dialog = new Window
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new RenameVariableView
                {
                    ViewModel = interaction.Input
                },
                ShowInTaskbar = false,
                MinWidth = 550,
                MinHeight = 200,
                Title = UIElements.RenameVariableView_Title,
                SizeToContent = SizeToContent.WidthAndHeight
            };

            // Awaits until the dialog closes, owned by the window hosting this view; the bool it
            // returns becomes the interaction's output.
            var result = await dialog.ShowDialog<bool>(this.GetWindow());
            interaction.SetOutput(result);
        }, RxApp.MainThreadScheduler);
    }
}
