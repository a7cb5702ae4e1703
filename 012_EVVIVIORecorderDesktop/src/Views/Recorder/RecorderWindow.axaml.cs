/*
 * Runs a recorder window whose bindings connect it to a RecorderViewModel: one button switches
 * between the start and stop listener commands, a list shows recorded actions, a combo box picks
 * the recorder mode, and a complete button ends the session. Bindings are made in Activate and are
 * tied to the activation's disposable, so they are released when the view deactivates. On the
 * first open only, a manually placed window is moved near the screen's top-right corner. Running
 * the complete command closes the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using BR.Enums;
using BR.Recorder;
using Highlighter.Avalonia;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;

namespace EVVIVIO.Recorder.Desktop.Views.Recorder
{
    [SingleInstanceView]
    public partial class RecorderWindow : ReactiveWindow<RecorderViewModel>
    {
        /// <summary>
        /// Set after the first open, so later opens keep wherever the window was last placed.
        /// </summary>
        private bool _isPositionInitialized;

        public RecorderWindow()
        {
            InitializeComponent();
            // Activate runs on each activation, and everything added to its CompositeDisposable is
            // disposed on deactivation.
            this.WhenActivated(Activate);
        }

        protected override void OnOpened(EventArgs e)
        {
            if (_isPositionInitialized)
            {
                base.OnOpened(e);

                return;
            }

            if (this.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                // With a corner at (1920, 0), the window goes to (1900, 20); if no corner position
                // comes back, Position stays unchanged.
                var screenCornerPosition = this.GetScreenCornerPosition(ScreenCorner.TopRight);
                if (screenCornerPosition != null)
                    Position = new PixelPoint(screenCornerPosition.Value.X - 20, screenCornerPosition.Value.Y + 20);
            }

            _isPositionInitialized = true;
            base.OnOpened(e);
        }

        private void Activate(System.Reactive.Disposables.CompositeDisposable d)
        {
            // Replay(1).RefCount lets the command and content chains share one CanExecute
            // subscription, and each new subscriber gets the latest value at once.
            var startButtonState = this.WhenAnyObservable(v => v.ViewModel!.StartListenerCommand.CanExecute)
                .Replay(1).RefCount();
            var stopButtonState = this.WhenAnyObservable(v => v.ViewModel!.StopListenerCommand.CanExecute)
                .Replay(1).RefCount();

            // Whichever command became able to run last picks the command, so the button carries
            // Start while the start command can run and Pause once the stop command can.
            startButtonState.Where(canExecute => canExecute).Select(_ => this.WhenAnyValue(v => v.ViewModel!.StartListenerCommand))
                .Merge(stopButtonState.Where(canExecute => canExecute).Select(_ => this.WhenAnyValue(v => v.ViewModel!.StopListenerCommand))).Switch()
                .BindTo(startStopButton, x => x.Command)
                .DisposeWith(d);
            // Built from the same filtered states as the command binding, so the label always
            // tracks the command that was chosen last.
            startButtonState.Where(canExecute => canExecute).Select(_ => Localization.UI.RecorderWindow_Start)
                .Merge(stopButtonState.Where(canExecute => canExecute).Select(_ => Localization.UI.RecorderWindow_Pause))
                .BindTo(startStopButton, x => x.Content)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.RecordedActions, v => v.recordedActionsListBox.ItemsSource)
                .DisposeWith(d);

            // Mode values are shown as display strings; the same conversion is used by the two-way
            // binding below so that items match.
            this.WhenAnyValue(v => v.ViewModel!.RecorderModes)
                .Select(modes => modes.Select(EnumHelper.GetDisplayValue).ToArray())
                .Subscribe(modes => this.recorderModeComboBox.ItemsSource = modes)
                .DisposeWith(d);

            // The combo box works on display strings, so the mode is turned into its display value
            // and parsed back on the way out. The selected item, not the display-only selection box
            // item, so that choosing a mode reaches the view model.
            this.Bind(ViewModel, vm => vm.RecorderMode, v => v.recorderModeComboBox.SelectedItem,
                    EnumHelper.GetDisplayValue, displayValue => EnumHelper.ConvertFromDisplayValue<RecorderOrPickerMode>((string)displayValue))
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CompleteCommand, v => v.completeButton)
                .DisposeWith(d);
            // Each execution result of the complete command closes the window; ObserveOn keeps
            // Close on the UI thread.
            this.WhenAnyObservable(v => v.ViewModel!.CompleteCommand)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Do(_ => Close())
                .Subscribe()
                .DisposeWith(d);
        }
    }
}
