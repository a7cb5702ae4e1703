/*
 * Records user actions. StartListener creates the listener of the chosen mode and appends each
 * action it reports, on the UI thread, as a RecorderActionViewModel owned by RecordedActions.
 * State, Active or Inactive, decides which of the start and stop commands is enabled.
 * CompleteAsync stops listening and sends the actions through the RPC server in their current list
 * order, and Dispose also stops listening.
 */
using BR.Recorder;

using EVVIVIO.Recorder.Actions.Listeners;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Mvvm.ViewModels
{
    /// <summary>
    /// Records the user's actions while the listener of the chosen mode is on, and sends them all to
    /// the Studio on completion.
    /// </summary>
    public partial class RecorderViewModel : ReactiveObject, IPickerOrRecorderViewModel, IDisposable
    {
        private readonly IActionListenerFactory _listenerFactory;
        private readonly IRecorderRpcServer _rpcServer;
        private readonly RecorderActionViewModel.Factory _actionViewModelFactory;
        /// <summary>
        /// Both are set while listening and both are cleared by StopListener.
        /// </summary>
        private IActionListener? _listener;
        private IDisposable? _subscription;

        [Reactive]
        public partial RecorderOrPickerMode RecorderMode { get; set; }

        [Reactive]
        public partial string? ErrorText { get; set; }

        [Reactive]
        internal partial ActionListenerState State { get; set; }

        public IEnumerable<RecorderOrPickerMode> RecorderModes { get; }

        public ObservableCollection<RecorderActionViewModel> RecordedActions { get; } = [];

        public ReactiveCommand<Unit, Unit> StartListenerCommand { get; }

        public ReactiveCommand<Unit, Unit> StopListenerCommand { get; }

        public ReactiveCommand<Unit, Unit> CompleteCommand { get; }

        public RecorderViewModel(
            IActionListenerFactory listenerFactory,
            IRecorderApplicationOptions options,
            IRecorderRpcServer rpcServer,
            RecorderActionViewModel.Factory actionViewModelFactory)
        {
            _listenerFactory = listenerFactory;
            _rpcServer = rpcServer;
            _actionViewModelFactory = actionViewModelFactory;
            RecorderModes = listenerFactory.GetRegisteredModes().ToArray();
            // Same fallback as the picker: the startup mode if it is registered or if none is,
            // else the first registered one.
            RecorderMode = RecorderModes.Contains(options.StartupRecorderPickerMode) || !RecorderModes.Any()
                ? options.StartupRecorderPickerMode
                : RecorderModes.First();

            StartListenerCommand = ReactiveCommand.Create(StartListener,
                this.WhenAnyValue(x => x.State).Select(x => x == ActionListenerState.Inactive));
            StopListenerCommand = ReactiveCommand.Create(StopListener,
                this.WhenAnyValue(x => x.State).Select(x => x == ActionListenerState.Active));
            CompleteCommand = ReactiveCommand.CreateFromTask(CompleteAsync);
            // Only start reports errors in ErrorText, e.g. when the listener cannot be created;
            // State then stays Inactive, since it is set last.
            StartListenerCommand.ThrownExceptions.Subscribe(e => ErrorText = e.Message);
        }

        private void StartListener()
        {
            ErrorText = null;
            var listener = _listenerFactory.Create(RecorderMode);
            _listener = listener;
            // ObserveOn moves each item onto the main thread scheduler before RecordedActions,
            // which the view shows, is changed. Each new item gets RecordedActions as its owner,
            // so it can move and remove itself.
            _subscription = listener.Actions
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(
                    actionOrError => actionOrError.Switch(
                        action => RecordedActions.Add(_actionViewModelFactory(action, RecordedActions)),
                        error => ErrorText = error.Message),
                    error =>
                    {
                        // An error item only sets ErrorText and recording goes on, whereas a
                        // failure of the stream itself also stops the listener.
                        ErrorText = error.Message;
                        StopListener();
                    });
            State = ActionListenerState.Active;
        }

        private void StopListener()
        {
            // The subscription is dropped before the listener is disposed, and both fields are
            // cleared, so a second call only sets State again.
            _subscription?.Dispose();
            _listener?.Dispose();
            _subscription = null;
            _listener = null;
            State = ActionListenerState.Inactive;
        }

        private async Task CompleteAsync(CancellationToken cancellationToken)
        {
            // Stopping first fixes the list, so no action is added while the message is built.
            StopListener();
            var message = new RecorderActionsMessage { Actions = RecordedActions.Select(x => x.Action).ToList() };
            await _rpcServer.SendRecorderActionsAsync(message, cancellationToken);
        }

        public void Dispose() => StopListener();
    }
}
