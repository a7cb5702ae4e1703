/*
 * Connects the scraping-result panel to its ScrapingResultViewModel and carries out the view
 * model's requests to open other windows. On each activation it binds commands, interaction
 * handlers and control properties, and registers them all on the activation's disposable so they
 * are released when the view deactivates. The interaction handlers either reuse an already open
 * data-table preview window or open a new one, ask the hosting ScraperWindow's view model to show
 * the selection window, or show a picker window from the service locator and wait until it closes
 * before answering the view model.
 */
namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

#region

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.VisualTree;
using Highlighter.Avalonia;
using Evvivio.Common.Extensions;
using EVVIVIO.Recorder.Desktop.Localization;
using EVVIVIO.Recorder.Desktop.Views.Picker;
using EVVIVIO.Recorder.Desktop.Views.Scraper.Result;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;

#endregion


public partial class ScrapingResultView : ReactiveUserControl<ScrapingResultViewModel>
{
    public ScrapingResultView()
    {
        InitializeComponent();

        // Bindings exist only while the view is active; a fresh set is created on each activation
        // and disposed with d.
        this.WhenActivated(d =>
                           {
                               BindCommands(d);
                               BindInteractions(d);
                               // SelectedItem and UseFirstRowAsHeader are two-way, so user changes
                               // flow back to the view model; the scroll check boxes below are
                               // bound one way, so the view model's values are pushed to them but
                               // their toggling is not written back by these bindings.
                               this.Bind(ViewModel,
                                         vm => vm.SelectedItem,
                                         v => v.listBoxResult.SelectedItem)
                                   .DisposeWith(d);

                               this.Bind(ViewModel,
                                         vm => vm.UseFirstRowAsHeader,
                                         v => v.useFirstRowAsHeader.IsChecked)
                                   .DisposeWith(d);

                               this.OneWayBind(ViewModel,
                                               vm => vm.IsBusyIndicatorVisible,
                                               v => v.busyIndicator.IsBusy)
                                   .DisposeWith(d);

                               // The select-next-page button is visible only while no next-page
                               // element settings exist; once the view model holds settings
                               // (non-null), the button hides.
                               this.OneWayBind(ViewModel,
                                               vm => vm.NextPageElementXPathSettings,
                                               v => v.selectNextPage.IsVisible,
                                               x => x == null)
                                   .DisposeWith(d);

                               this.OneWayBind(ViewModel,
                                               vm => vm.UseVerticalScroll,
                                               v => v.useVerticalScroll.IsChecked)
                                   .DisposeWith(d);

                               this.OneWayBind(ViewModel,
                                               vm => vm.UseHorizontalScroll,
                                               v => v.useHorizontalScroll.IsChecked)
                                   .DisposeWith(d);
                           });
    }

    #region Bind Handling

    private void BindInteractions(CompositeDisposable d)
    {
        this.BindInteraction(ViewModel,
                             vm => vm.ShowDataTableInteraction,
                             HandleShowDataTableInteraction)
            .DisposeWith(d);

        this.BindInteraction(ViewModel,
                             vm => vm.ShowSelectionWindowInteraction,
                             HandleShowSelectionWindowInteraction)
            .DisposeWith(d);

        this.BindInteraction(ViewModel,
                             vm => vm.ShowPickerWindowInteraction,
                             HandlePickerWindowInteractionAsync)
            .DisposeWith(d);
    }

    private void BindCommands(CompositeDisposable d)
    {
        this.BindCommand(ViewModel,
                         vm => vm.CloseCommand,
                         v => v.close)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.RestartSelectionCommand,
                         v => v.reSelect)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.SelectColumnCommand,
                         v => v.addColumn)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.CompleteCommand,
                         v => v.complete)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.SelectNextPageElementCommand,
                         v => v.selectNextPage)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.ClearNextPageXPath,
                         v => v.clearSelectNextPage)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.EditNextPageElementCommand,
                         v => v.editNextPage)
            .DisposeWith(d);

        this.BindCommand(ViewModel,
                         vm => vm.ShowDataTableCommand,
                         v => v.showTable)
            .DisposeWith(d);
    }

    #endregion

    #region Interaction Handlers

    /// <summary>
    /// Opens at most one preview window per lookup: it reuses the first PreviewDataTableWindow
    /// among the desktop lifetime's open windows, otherwise it creates one.
    /// </summary>
    public IObservable<Unit> HandleShowDataTableInteraction(IInteractionContext<System.Data.DataTable?, Unit> interaction)
    {
        // Windows is null when the application has no classic desktop lifetime, in which case
        // secondWindow stays null and a new window is created.
        var mainWindow = (Application.Current?
                                     .ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows;

        var secondWindow = mainWindow?
                          .OfType<PreviewDataTableWindow>()
                          .FirstOrDefault();

        if (secondWindow == null)
        {
            secondWindow = new PreviewDataTableWindow();
            secondWindow.titleBarView.title.Text = UI.ScraperDataView_Title;
            secondWindow.LoadData(interaction.Input);
            secondWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            secondWindow.Show();
        }
        else
        {
            // An existing window gets the new table and is restored from minimized before
            // activation, since activating alone may leave it minimized.
            secondWindow.LoadData(interaction.Input);
            if (secondWindow.WindowState == WindowState.Minimized)
                secondWindow.WindowState = WindowState.Normal;
            secondWindow.Activate();
        }

        // The output is set before returning, and the returned observable emits once to signal
        // that the handler finished.
        interaction.SetOutput(Unit.Default);

        return Observable.Return(Unit.Default);
    }

    public async Task HandleShowSelectionWindowInteraction(IInteractionContext<Unit, IDisposable> context)
    {
        // Requires that this view sits inside a ScraperWindow whose ViewModel is set; the
        // disposable returned by ShowSelectionWindow is handed back to the caller, which then
        // controls it.
        var disposable = await this.FindAncestorOfType<ScraperWindow>()!.ViewModel!.ShowSelectionWindow();

        context.SetOutput(disposable);
    }

    /// <summary>
    /// The view model passed as input drives the picker; the interaction only completes after the
    /// picker window has closed.
    /// </summary>
    private async Task HandlePickerWindowInteractionAsync(IInteractionContext<PickerViewModel, Unit> context)
    {
        var picker = CreateMainPickerWindow();
        picker.ViewModel = context.Input;
        // The disposable returned here is held while the picker is open and disposed only after
        // the picker's Closed event.
        var presenter = this.HideTopLevelWindow();

        picker.Show();

        // Take(1) makes the await finish on the first Closed event instead of waiting for the
        // event stream to end.
        await picker.Events().Closed.Take(1);

        presenter.Dispose();

        context.SetOutput(Unit.Default);
    }

    #endregion

    /// <summary>
    /// Resolves the picker window through Splat's current locator, so a PickerWindow must be
    /// registered there.
    /// </summary>
    private PickerWindow CreateMainPickerWindow()
    {
        return Locator.Current.GetRequiredService<PickerWindow>();
    }
}
