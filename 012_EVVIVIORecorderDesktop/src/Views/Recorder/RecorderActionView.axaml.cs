/*
 * Binds one recorded action's view model to its text blocks and buttons while the control is
 * active, and disposes every binding when it is deactivated. When the view model raises its picker
 * interaction, the handler hands the interaction's input to a picker window taken from the service
 * locator. It then hides the window that holds this control and waits for the picker to close
 * before answering with Unit.
 */
using Avalonia.ReactiveUI;
using Evvivio.Common.Extensions;
using EVVIVIO.Recorder.Desktop.Views.Picker;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using Highlighter.Avalonia;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Desktop.Views.Recorder;

/// <summary>One recorded action: its title, XPath and check result, with buttons to check, edit, move and remove it.</summary>
public partial class RecorderActionView : ReactiveUserControl<RecorderActionViewModel>
{
    public RecorderActionView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Title, v => v.titleTextBlock.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.XPath, v => v.xPathTextBlock.Text).DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CheckResult, v => v.checkResultTextBlock.Text).DisposeWith(d);
            // The check result block is visible only while the result is non-null.
            this.OneWayBind(ViewModel, vm => vm.CheckResult, v => v.checkResultTextBlock.IsVisible, text => text != null)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CheckXPathCommand, v => v.checkXPathButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditXPathCommand, v => v.editXPathButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.MoveUpCommand, v => v.moveUpButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.MoveDownCommand, v => v.moveDownButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.RemoveCommand, v => v.removeButton).DisposeWith(d);

            // The view model's interaction awaits this handler, so it resumes only after the
            // picker window has closed.
            this.BindInteraction(ViewModel, vm => vm.ShowPickerWindowInteraction, HandlePickerWindowInteractionAsync)
                .DisposeWith(d);
        });
    }

    /// <summary>Shows the picker for the given view model, with the recorder hidden, and completes once it closes.</summary>
    private async Task HandlePickerWindowInteractionAsync(IInteractionContext<PickerViewModel, Unit> context)
    {
        var picker = Locator.Current.GetRequiredService<PickerWindow>();
        picker.ViewModel = context.Input;
        var presenter = this.HideTopLevelWindow();

        picker.Show();
        // Take(1) completes the sequence on the first Closed event, so the await ends at that
        // first close.
        await picker.Events().Closed.Take(1);

        // The recorder comes back only after the picker has closed.
        presenter.Dispose();

        // A ReactiveUI interaction counts as handled only once its output is set.
        context.SetOutput(Unit.Default);
    }
}
