/*
 * Runs the scraper's selections and wires the start and result views to them. Starting, restarting
 * or adding a column goes through SelectColumnAsync, and the next-page element through
 * SelectNextPageAsync. Both run the pick in SelectAsync, which records a cancellation source and a
 * next-page flag that ShowSelectionWindow reads while showing the selection window. Results are
 * stored on ScrapingResultViewModel, which is then asked to scrape again. The pointpath it
 * produces on completion is sent through the RPC server when one is present.
 */
using BR.Engine.Recorder;
using BR.Recorder;
using BR.XPath;

using DynamicData.Binding;

using EVVIVIO.Recorder.Mvvm.Localization;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Picker;
using EVVIVIO.Recorder.Rpc;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace EVVIVIO.Recorder.Mvvm.ViewModels.Scraper
{
    /// <summary>
    /// The scraper: the user selects two cells of each column (and, if wanted, the next-page
    /// element) while the selection window is shown, the columns are scraped for the preview, and
    /// on completion their pointpath XML goes to the Studio.
    /// </summary>
    public partial class ScraperViewModel : ReactiveObject
    {
        private readonly IElementPickerFactory _pickerFactory;
        private readonly IRecorderApplicationOptions _options;
        private readonly IAbstractFactory<SelectionViewModel> _selectionFactory;
        private readonly IScraperRpcServer? _rpcServer;
        /// <summary>
        /// Source of the pick under way, replaced by each SelectAsync; the selection window's stop
        /// button cancels it.
        /// </summary>
        private CancellationTokenSource? _selectionCancellation;
        /// <summary>
        /// Chooses which tooltip the selection window shows.
        /// </summary>
        private bool _selectingNextPage;

        [Reactive]
        public partial bool IsSelectedXpathSettingsIsNotEmpty { get; set; }

        public EmptyViewModel EmptyViewModel { get; }

        public ScrapingResultViewModel ScrapingResultViewModel { get; }

        /// <summary>Sends the pointpath XML; the window closes when it has run.</summary>
        public ReactiveCommand<string, Unit> CompleteCommand { get; }

        public Interaction<SelectionViewModel, IDisposable> ShowSelectionWindowInteraction { get; } = new();

        public Interaction<Unit, Unit> CloseWindow { get; } = new();

        public Interaction<(string, string)?, Unit> ShowErrorInteraction { get; } = new();

        public Interaction<Unit, Unit> CloseErrorInteraction { get; } = new();

        /// <param name="rpcServer">Registered only when the Recorder runs in the Scraper mode.</param>
        public ScraperViewModel(
            IElementPickerFactory pickerFactory,
            IRecorderApplicationOptions options,
            EmptyViewModel emptyViewModel,
            ScrapingResultViewModel scrapingResultViewModel,
            IAbstractFactory<SelectionViewModel> selectionFactory,
            IScraperRpcServer? rpcServer = null)
        {
            _pickerFactory = pickerFactory;
            _options = options;
            _selectionFactory = selectionFactory;
            _rpcServer = rpcServer;
            EmptyViewModel = emptyViewModel;
            ScrapingResultViewModel = scrapingResultViewModel;
            var result = scrapingResultViewModel;

            CompleteCommand = ReactiveCommand.CreateFromTask<string>(CompleteAsync);
            // Each pointpath the result view's CompleteCommand produces runs this view model's
            // CompleteCommand with it.
            result.CompleteCommand.InvokeCommand(CompleteCommand);
            result.CloseCommand.SelectMany(_ => CloseWindow.Handle(Unit.Default)).Subscribe();

            // The empty view starts the first selection itself; the result view's commands ask its
            // view for the selection window.
            emptyViewModel.StartSelectionCommand
                .SelectMany(_ => SelectColumnAsync(emptyViewModel.Mode, restart: true, fromResultView: false).ToObservable())
                .Subscribe();
            result.RestartSelectionCommand
                .SelectMany(_ => SelectColumnAsync(result.CurrentPickerMode, restart: true, fromResultView: true).ToObservable())
                .Subscribe();
            result.SelectColumnCommand
                .SelectMany(_ => SelectColumnAsync(result.CurrentPickerMode, restart: false, fromResultView: true).ToObservable())
                .Subscribe();
            result.SelectNextPageElementCommand
                .SelectMany(_ => SelectNextPageAsync().ToObservable())
                .Subscribe();

            // After the error is shown, ErrorMessage goes back to null, so the same message set
            // again is a change and is shown again.
            result.WhenAnyValue(x => x.ErrorMessage)
                .Where(x => x != null)
                .SelectMany(x => ShowErrorInteraction.Handle(x))
                .Subscribe(_ => result.ErrorMessage = null);

            // Switch follows whichever column collection is current and drops the old one's
            // subscription. Null counts as empty, and every change of the current collection
            // re-evaluates whether any column exists.
            result.WhenAnyValue(x => x.XpathSettings)
                .Select(columns => columns == null
                    ? Observable.Return(false)
                    : columns.ObserveCollectionChanges().Select(_ => columns.Count > 0).StartWith(columns.Count > 0))
                .Switch()
                .Subscribe(x => IsSelectedXpathSettingsIsNotEmpty = x);
        }

        /// <summary>
        /// Shows the selection window over the hidden scraper window; disposing the result closes it.
        /// Its stop button cancels the selection under way.
        /// </summary>
        public async Task<IDisposable> ShowSelectionWindow()
        {
            var selection = _selectionFactory.Create();
            selection.ShowSelectColumnToolTip = !_selectingNextPage;
            selection.ShowSelectNextElemetToolTip = _selectingNextPage;
            // Captured now, so the stop button cancels the selection this window was shown for,
            // even after a later selection replaces the field.
            var cancellation = _selectionCancellation;
            var stop = selection.CancelSelection.Subscribe(_ => cancellation?.Cancel());
            var window = await ShowSelectionWindowInteraction.Handle(selection);
            // Disposing the result ends the stop subscription as well as closing the window.
            return new CompositeDisposable(stop, window);
        }

        /// <summary>
        /// Selects a column with the picker of <paramref name="mode"/>: in place of all columns
        /// when restarting, else beside them; then scrapes the columns again.
        /// </summary>
        private async Task SelectColumnAsync(RecorderOrPickerMode mode, bool restart, bool fromResultView)
        {
            var result = ScrapingResultViewModel;
            // Any scrape under way is cancelled before the columns change.
            await result.CancelScraping();
            var columns = new ScraperXPathInfo();
            // When adding, the picker gets the existing columns, so the new one is chosen beside
            // them; restarting starts from none.
            if (!restart && result.XpathSettings != null)
            {
                columns.Columns.AddRange(result.XpathSettings);
            }

            IElementPicker picker;
            try
            {
                // Creating the picker sits inside the try, so a failure to create it also reaches
                // the error dialog.
                picker = _pickerFactory.Create(mode);
                columns = await SelectAsync(
                    token => picker.PickStructElementsAsync(PickOptions, columns, token),
                    nextPage: false,
                    fromResultView);
            }
            catch (OperationCanceledException)
            {
                // A cancelled pick returns without changing the columns, the table or the stored
                // picker.
                return;
            }
            catch (NotSupportedException e)
            {
                await ShowErrorInteraction.Handle((Resources.Scraper_NotFoundDll_Message, e.Message));
                return;
            }
            catch (Exception e)
            {
                await ShowErrorInteraction.Handle((Resources.Scraper_CreateSelectStruct_ErrorMessage, e.Message));
                return;
            }

            // Stored so that the next-page pick can reuse the same picker.
            result.ElementPicker = picker;
            result.CurrentPickerMode = mode;
            // With no columns held yet, even an add takes the fresh-collection path.
            if (restart || result.XpathSettings == null)
            {
                // No table first, so the columns are not matched with the old table's.
                result.DataTable = null;
                result.NextPageElementXPathSettings = null;
                result.XpathSettings = new ObservableCollection<XPathSettings>(columns.Columns);
            }
            else
            {
                // Only columns past the existing count are appended: with 2 columns held and 3
                // returned, the third is added to the collection already shown.
                foreach (var column in columns.Columns.Skip(result.XpathSettings.Count))
                {
                    result.XpathSettings.Add(column);
                }
            }

            // Run after the columns change, so the preview covers the new set.
            await result.ScrapDataCommand.Execute();
        }

        private async Task SelectNextPageAsync()
        {
            var result = ScrapingResultViewModel;
            try
            {
                // Reuses the picker of the last column selection, or creates one for the current
                // mode.
                var picker = result.ElementPicker ?? _pickerFactory.Create(result.CurrentPickerMode);
                var element = await SelectAsync(
                    token => picker.PickElementAsync(PickOptions, token),
                    nextPage: true,
                    fromResultView: true);
                // When nothing was picked, the previous next-page element is kept.
                if (element != null)
                {
                    result.NextPageElementXPathSettings = element.XPathSettings;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                await ShowErrorInteraction.Handle((Resources.Scraper_CreateSelectNextPage_ErrorMessage, e.Message));
            }
        }

        /// <summary>
        /// Built on each use, so it reflects the option's value at that time.
        /// </summary>
        private ElementPickOptions PickOptions => new() { RootElementOnly = _options.RootElementOnly };

        /// <summary>Runs <paramref name="pick"/> while the selection window is shown, which can cancel it.</summary>
        private async Task<T> SelectAsync<T>(Func<CancellationToken, Task<T>> pick, bool nextPage, bool fromResultView)
        {
            // Any error shown is closed before a new selection begins.
            await CloseErrorInteraction.Handle(Unit.Default);
            using var cancellation = new CancellationTokenSource();
            // Both fields are set before the window is shown, because ShowSelectionWindow reads
            // them then.
            _selectionCancellation = cancellation;
            _selectingNextPage = nextPage;
            // The result view shows the window through its own interaction, while the first
            // selection from the start page uses ShowSelectionWindow here.
            var window = fromResultView
                ? await ScrapingResultViewModel.ShowSelectionWindowInteraction.Handle(Unit.Default)
                : await ShowSelectionWindow();
            // The window is disposed when the pick ends, whether it returns, is cancelled or
            // throws.
            using (window)
            {
                return await pick(cancellation.Token);
            }
        }

        private async Task CompleteAsync(string pointPath, CancellationToken cancellationToken)
        {
            // Without an RPC server nothing is sent, and NextPageXPath is null when no next-page
            // element was chosen.
            if (_rpcServer != null)
            {
                await _rpcServer.SendPickerElementAsync(new ScraperMessage
                {
                    PickerMode = ScrapingResultViewModel.CurrentPickerMode,
                    PointPath = pointPath,
                    NextPageXPath = ScrapingResultViewModel.NextPageElementXPathSettings?.XPath
                }, cancellationToken);
            }
        }
    }
}
