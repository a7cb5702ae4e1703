/*
 * Runs the scraper window for its view model. On each activation it closes itself when
 * CompleteCommand emits, answers four view-model interactions and binds the toggleable content's
 * secondary state to whether any XPath settings are selected. The selection interaction hides this
 * window, shows a picker window and hands back a disposable that undoes both. The error
 * interactions open and close an ErrorMessageWindow.
 */
using Highlighter.Avalonia;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using Splat;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

using Avalonia.ReactiveUI;
using Evvivio.Common.Extensions;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

[SingleInstanceView]
public partial class ScraperWindow : ReactiveWindow<ScraperViewModel>
{
    public ScraperWindow()
    {
        InitializeComponent();

        // Everything registered here is disposed through d on deactivation, so activating the
        // window again does not stack duplicate handlers.
        this.WhenActivated(d =>
        {
            // WhenAnyObservable follows the command through ViewModel replacement, and each
            // command result closes the window on the UI thread.
            this.WhenAnyObservable(v => v.ViewModel.CompleteCommand)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => Close())
                .Subscribe()
                .DisposeWith(d);

            BindInteraction(d);
            
            this.WhenAnyValue(x => x.ViewModel.IsSelectedXpathSettingsIsNotEmpty)
                .BindTo(toggleableContent, x => x.IsSecondaryContentActive)
                .DisposeWith(d);
        });
    }

    private void BindInteraction(CompositeDisposable d)
    {
        this.BindInteraction(ViewModel, vm => vm.ShowSelectionWindowInteraction, HandleSelectionWindowInteraction).DisposeWith(d);
        this.BindInteraction(ViewModel, vm => vm.CloseWindow, HandleCloseWindowInteraction).DisposeWith(d);
        this.BindInteraction(ViewModel, vm => vm.ShowErrorInteraction, HandleErrorWindowInteraction).DisposeWith(d);
        this.BindInteraction(ViewModel, vm => vm.CloseErrorInteraction, HandleCloseErrorMessageWindowInteraction).DisposeWith(d);
    }

    private IObservable<Unit> HandleSelectionWindowInteraction(IInteractionContext<SelectionViewModel, IDisposable> context)
    {
        var pickerWindow = CreatePickerWindow();
        pickerWindow.ViewModel = context.Input;

        // The returned handle is disposed only together with closing the picker, so this window
        // stays hidden until the caller disposes the output.
        var parentWindowState = this.HideTopLevelWindow();

        // The caller owns this disposable, and disposing it closes the picker first and then
        // releases this window's hidden state.
        var disposable = Disposable.Create(
            () =>
            {
                pickerWindow.Close();
                parentWindowState.Dispose();
            });

        pickerWindow.Show();
        // Positioning happens after Show, using the screen that currently hosts this window.
        var o = this.Screens.ScreenFromWindow(this);
        pickerWindow.SetPositionOnScreen(o);

        context.SetOutput(disposable);

        return Observable.Return(Unit.Default);
    }

    private IObservable<Unit> HandleErrorWindowInteraction(IInteractionContext<(string, string)?, Unit> context)
    {
        // ObserveOn moves the window work onto the UI thread, because the interaction may be
        // raised from another thread.
        return Observable.Return(Unit.Default)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Do(_ =>
            {
                // Activate the main window to grab focus away from the browser.
                Activate();
                Focus();

                // Issue platform commands to ensure that the main window is the top-most, regardless of who has focus.
                Topmost = true;
                Topmost = false;

                var errorWindow = CreateErrorMessageWindow();

                // Input is a nullable tuple, so a null input makes .Value throw; Item1 is the
                // title and Item2 the description.
                errorWindow.errorTitle.Text = context.Input!.Value.Item1;
                errorWindow.errorDescription.Text = context.Input!.Value.Item2;
                errorWindow.Topmost = true;

                // Showing with this as owner ties the error window to this window.
                errorWindow.Show(this);

                context.SetOutput(Unit.Default);
            });
    }

    private IObservable<Unit> HandleCloseWindowInteraction(IInteractionContext<Unit, Unit> interaction)
    {
        return Observable.Return(Unit.Default)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Do(_ =>
            {
                Close();
                interaction.SetOutput(Unit.Default);
            });
    }

    public IObservable<Unit> HandleCloseErrorMessageWindowInteraction(IInteractionContext<Unit, Unit> interaction)
    {
        // This takes the first open ErrorMessageWindow. Without a classic desktop lifetime or an
        // open error window, nothing is closed but the output is still set.
        var errorMessageWindow =
            (Avalonia.Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.Windows.OfType<ErrorMessageWindow>().FirstOrDefault();

        errorMessageWindow?.Close();

        interaction.SetOutput(Unit.Default);
        return Observable.Return(Unit.Default);
    }

    private SelectionWindow CreatePickerWindow()
    {
        // The locator resolves the window, so registration decides whether each call gets a new
        // instance.
        var window =
            Locator.Current.GetRequiredService<SelectionWindow>();

        return window;
    }

    private ErrorMessageWindow CreateErrorMessageWindow()
    {
        var window =
            Locator.Current.GetRequiredService<ErrorMessageWindow>();

        return window;
    }
}
