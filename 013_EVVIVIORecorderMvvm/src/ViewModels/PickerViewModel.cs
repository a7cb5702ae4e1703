/*
 * Drives the picker window. PickElementCommand asks the picker of the current mode for one element
 * and stores its XPath settings in ElementInformationViewModel, which enables the check, reduce
 * and complete commands. Every read of Picker asks the factory for the current mode's picker, so
 * changing PickerMode takes effect on the next command. Failures of the four working commands are
 * shown in ErrorText. CompleteCommand sets IsConfirmed and, when an RPC server was injected, sends
 * the mode and the settings.
 */
using BR.Recorder;

using EVVIVIO.Recorder.Mvvm.Localization;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Picker;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Mvvm.ViewModels
{
    /// <summary>
    /// Picks one element, web or desktop, and lets the user check and trim its XPath. Started in the
    /// Picker mode it sends the element to the Studio on completion; opened from the recorder or the
    /// scraper it only tells, by <see cref="IsConfirmed"/>, whether the user kept the XPath.
    /// </summary>
    public partial class PickerViewModel : ReactiveObject, IPickerOrRecorderViewModel
    {
        private static readonly TimeSpan HighlightDuration = TimeSpan.FromSeconds(2);

        private readonly IElementPickerFactory _pickerFactory;
        private readonly IRecorderApplicationOptions _options;
        private readonly IPickerRpcServer? _rpcServer;

        [Reactive]
        public partial RecorderOrPickerMode PickerMode { get; set; }

        [Reactive]
        public partial ElementInformationViewModel? ElementInformationViewModel { get; set; }

        [Reactive]
        public partial bool ReverseXPathNodes { get; set; }

        [Reactive]
        public partial string? MatchingElementsText { get; set; }

        [Reactive]
        public partial string? ErrorText { get; set; }

        public IReadOnlyList<RecorderOrPickerMode> PickerModes { get; }

        public bool IsConfirmed { get; private set; }

        public ReactiveCommand<Unit, Unit> PickElementCommand { get; }

        public ReactiveCommand<Unit, Unit> CheckXPathCommand { get; }

        public ReactiveCommand<Unit, Unit> ReduceXPathCommand { get; }

        public ReactiveCommand<Unit, Unit> CompleteCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <param name="rpcServer">Registered only when the Recorder runs in the Picker mode.</param>
        public PickerViewModel(IElementPickerFactory pickerFactory, IRecorderApplicationOptions options, IPickerRpcServer? rpcServer = null)
        {
            _pickerFactory = pickerFactory;
            _options = options;
            _rpcServer = rpcServer;
            PickerModes = pickerFactory.GetRegisteredModes().ToArray();
            // Keeps the startup mode when it is registered, or when no mode is registered at all.
            // Otherwise it falls back to PickerModes[0], e.g. the first of two registered modes
            // when the startup mode is neither of them.
            PickerMode = PickerModes.Contains(options.StartupRecorderPickerMode) || PickerModes.Count == 0
                ? options.StartupRecorderPickerMode
                : PickerModes[0];
            ReverseXPathNodes = options.ReverseXPathNodes;

            // The commands that read XPath are enabled only while an element is held, which is
            // what the null-forgiving operator in XPath relies on.
            var hasElement = this.WhenAnyValue(x => x.ElementInformationViewModel).Select(x => x != null);
            PickElementCommand = ReactiveCommand.CreateFromTask(PickElementAsync);
            CheckXPathCommand = ReactiveCommand.CreateFromTask(CheckXPathAsync, hasElement);
            ReduceXPathCommand = ReactiveCommand.CreateFromTask(ReduceXPathAsync, hasElement);
            CompleteCommand = ReactiveCommand.CreateFromTask(CompleteAsync, hasElement);
            CancelCommand = ReactiveCommand.Create(() => { IsConfirmed = false; });

            // CancelCommand only clears a flag, so only these four report failures, each message
            // prefixed with the localized error label.
            foreach (var command in new[] { PickElementCommand, CheckXPathCommand, ReduceXPathCommand, CompleteCommand })
            {
                command.ThrownExceptions.Subscribe(e => ErrorText = $"{Resources.PickerViewModel_ErrorTextBlock} {e.Message}");
            }
        }

        private IElementPicker Picker => _pickerFactory.Create(PickerMode);

        private string XPath => ElementInformationViewModel!.XPathSettings.XPath;

        private async Task PickElementAsync(CancellationToken cancellationToken)
        {
            // Clears the old error and match count before the pick, so they are not shown beside a
            // new element.
            ErrorText = null;
            MatchingElementsText = null;
            var element = await Picker.PickElementAsync(new ElementPickOptions { RootElementOnly = _options.RootElementOnly }, cancellationToken);
            // A null result, when nothing was picked, keeps the element held before.
            if (element != null)
            {
                ElementInformationViewModel = new ElementInformationViewModel { XPathSettings = element.XPathSettings };
            }
        }

        private async Task CheckXPathAsync(CancellationToken cancellationToken)
        {
            var result = await Picker.HighlightElementsAsync(XPath, HighlightDuration, cancellationToken);
            MatchingElementsText = result.IsFound
                ? string.Format(Resources.MatchingElementsFormat, result.Count)
                : Resources.FailedToHighlightElement;
        }

        /// <summary>
        /// Switches off, from the first on, each step of the XPath without which it still finds
        /// exactly one element; the element's own step stays.
        /// </summary>
        private async Task ReduceXPathAsync(CancellationToken cancellationToken)
        {
            ErrorText = null;
            // The picker is taken once, so every count of this pass uses the same one even if
            // PickerMode changes meanwhile.
            var picker = Picker;
            var nodes = ElementInformationViewModel!.XPathSettings.Nodes;
            // Reducing starts only from an XPath that matches exactly one element; zero or several
            // matches stop with an error and change nothing.
            if (await picker.CountMatchingElementsAsync(XPath, cancellationToken) != 1)
            {
                ErrorText = Resources.ReduceXPath_NotFound;
                return;
            }

            // The last node is never tried, and the candidates are copied to a list first. With
            // nodes A, B, C, D all enabled, A is switched off and stays off if the XPath still
            // counts 1. Then B is tried, then C, each test seeing the choices made before it.
            foreach (var node in nodes.Take(nodes.Count - 1).Where(n => n.IsEnabled).ToList())
            {
                node.IsEnabled = false;
                // A failed search counts as -1, so the node is switched back on and the pass goes
                // on.
                if (await CountOrNoneAsync(picker, cancellationToken) != 1)
                {
                    node.IsEnabled = true;
                }
            }
        }

        /// <summary>The number of matches, or -1 when the provider can't search by the XPath.</summary>
        private async Task<int> CountOrNoneAsync(IElementPicker picker, CancellationToken cancellationToken)
        {
            try
            {
                return await picker.CountMatchingElementsAsync(XPath, cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return -1;
            }
        }

        private async Task CompleteAsync(CancellationToken cancellationToken)
        {
            // Set before sending, so a caller without an RPC server, such as the recorder or the
            // scraper, still sees the XPath as kept.
            IsConfirmed = true;
            if (_rpcServer != null)
            {
                await _rpcServer.SendPickerElementAsync(new PickerElementMessage
                {
                    PickerMode = PickerMode,
                    XPathSettings = ElementInformationViewModel!.XPathSettings
                }, cancellationToken);
            }
        }
    }
}
