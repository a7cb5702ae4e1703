/*
 * Shows the dependency list, the selected dependency's details and its versions, and routes
 * download and refresh commands to the view model. On activation it binds the list, the selection
 * details, the busy state and the commands, and registers handlers for four view-model
 * interactions. Those handlers either show message boxes or adjust selection on the UI thread.
 * Every binding and handler is disposed with the activation scope. Choosing a dependency feeds its
 * versions into the combo box, and a subscription then moves that combo box to its first entry.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Tools.DependencyManager;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using System.Linq;
using System.Reactive.Linq;

namespace Studio.Views.ProjectScreen.Tools.DependencyManager;

public partial class DependencyManagerView : ReactiveWindow<DependencyManagerViewModel>
{
    public DependencyManagerView()
    {
        InitializeComponent();

        // Bindings exist only while the window is active, so view-model changes made while it is
        // deactivated do not reach the controls.
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel,vm => vm.Dependencies, v => v.DependenciesListBox.ItemsSource).DisposeWith(d);
            // Placed before the SelectedVersion binding, so the combo box already has its items
            // source bound when its selected item is bound.
            InitializeSelectDependency(d);
            this.Bind(ViewModel,vm => vm.SelectedVersion , v =>  v.cmbVersionSelected.SelectedItem).DisposeWith(d);
            this.OneWayBind(ViewModel,vm => vm.IsBusy, v => v.busyIndicator.IsBusy).DisposeWith(d);
            this.OneWayBind(ViewModel,vm => vm.StatusText, v => v.busyIndicatorTextblock.Text).DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.DownloadDependencyFromMaster, v => v.btnDownload).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.UpdateDependencyListFromMaster, v => v.btnUpdate).DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.UpdateSelectIndex, SelectIndexVersionComboboxHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.RefreshSelectInteraction, RefreshSelectHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ErrorDuplicateInstallInteraction, ErrorDuplicateInstallHandler).DisposeWith(d);
            this.BindInteraction(ViewModel, vm => vm.ErrorMaterStorageInteraction, ErrorMaterStorageHandler).DisposeWith(d);
            
            // Each time a non-null version list is assigned, including the empty fallback, the
            // combo box is moved to index 0 so a newly chosen dependency starts on its first
            // listed version.
            this.WhenAnyValue(x => x.cmbVersionSelected.ItemsSource)
                .WhereNotNull()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => { this.cmbVersionSelected.SelectedIndex = 0; });
        });

        // Registered for the tunnelling phase so the window closes on the press itself, ahead of
        // the button's own pointer handling.
        btnClose.AddHandler(Button.PointerPressedEvent, (_, _) =>
        {
            this.Close();
        }, RoutingStrategies.Tunnel);

        Title = Localization.UIElements.Controls_ProjectTree_DependencyManagerButton;

    }

    /// <summary>
    /// The list selection is two-way bound, and each detail field is projected from it; when the
    /// selection is null every field becomes an empty string rather than keeping stale text.
    /// </summary>
    private void InitializeSelectDependency(System.Reactive.Disposables.CompositeDisposable d)
    {
        this.Bind(ViewModel,vm => vm.SelectedDependency, v => v.DependenciesListBox.SelectedItem).DisposeWith(d);
        
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency,
            v => v.tbNameSelected.Text,
            value => value?.Name ?? string.Empty).DisposeWith(d);
        
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency,
            v => v.tbDescrSelected.Text,
            value => value?.Description ?? string.Empty).DisposeWith(d);
        
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency,
            v => v.tbAuthorSelected.Text,
            value => value?.Author ?? string.Empty).DisposeWith(d);
        
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency,
            v => v.tbCurrentVersionSelected.Text,
            value => value?.CurrentVersion?.ToNormalizedString() ?? string.Empty).DisposeWith(d);
        
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency,
            v => v.tbCompanySelected.Text,
            value => value?.Company ?? string.Empty).DisposeWith(d);

        // A missing selection or a null version list yields an empty sequence instead of null, so
        // the combo box is cleared rather than left with the previous dependency's versions.
        this.OneWayBind(ViewModel,vm => vm.SelectedDependency, 
            v => v.cmbVersionSelected.ItemsSource,
            value => value?.Versions ?? Enumerable.Empty<NuGet.Versioning.NuGetVersion>()).DisposeWith(d);
        
    }

    /// <summary>
    /// The warning has only an Ok button, and the interaction completes with Unit once the box is
    /// dismissed.
    /// </summary>
    private IObservable<Unit> ErrorMaterStorageHandler(IInteractionContext<Unit, Unit> context)
    {
        return Observable
            .StartAsync(async () =>
            {
                await MessageBoxes.ShowAsync(
                    this.GetWindow(),
                     Localization.UIElements.DependencyManager_Dependency_NotFound_Message,
                     Localization.UIElements.DependencyManager_Dependency_NotFound_Title,
                    ButtonEnum.Ok,
                    MsBox.Avalonia.Enums.Icon.Warning);
                context.SetOutput(Unit.Default);
            }, RxApp.MainThreadScheduler);
    }

    /// <summary>
    /// The output is true only when Yes is pressed; any other result counts as false.
    /// </summary>
    private IObservable<Unit> ErrorDuplicateInstallHandler(IInteractionContext<Unit, bool> context)
    {
        return Observable
            .StartAsync(async () =>
            {
                var result  =  await MessageBoxes.ShowAsync(
                    this.GetWindow(),
                    Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Message,
                    Localization.UIElements.DependencyManager_Dependency_AlreadyInstall_Title,
                    ButtonEnum.YesNo,
                    MsBox.Avalonia.Enums.Icon.Warning);
                context.SetOutput(result == ButtonResult.Yes);
            }, RxApp.MainThreadScheduler);
    }

    private IObservable<Unit> SelectIndexVersionComboboxHandler(IInteractionContext<Unit, Unit> context)
    {
        // Runs on the main-thread scheduler because it touches a control.
        return Observable.Start(() => {
            this.cmbVersionSelected.SelectedIndex = 0;
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
    }

    private IObservable<Unit> RefreshSelectHandler(IInteractionContext<DependencyManagerModel, Unit> context)
    {
        return Observable.Start(() => {
            // Clearing first makes re-assigning the same item register as a change, so the bound
            // SelectedDependency and its detail fields refresh even when Input is already
            // selected.
            DependenciesListBox.SelectedItem = null;
            DependenciesListBox.SelectedItem = context.Input;
            context.SetOutput(Unit.Default);
        }, RxApp.MainThreadScheduler);
    }
}
