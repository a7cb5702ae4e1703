/*
 * Holds the scraper's start page: which of web and desktop have a registered picker, which one is
 * chosen, and a start command whose runs ScraperViewModel listens to.
 */
using BR.Recorder;

using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Picker;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System.Linq;
using System.Reactive;

namespace EVVIVIO.Recorder.Mvvm.ViewModels.Scraper
{
    /// <summary>The scraper before anything is selected: where to scrape (web or desktop), and the start.</summary>
    public partial class EmptyViewModel : ReactiveObject
    {
        [Reactive]
        public partial bool UseWebProvider { get; set; }

        public bool IsWebAvailable { get; }

        public bool IsDesktopAvailable { get; }

        public RecorderOrPickerMode Mode => UseWebProvider ? RecorderOrPickerMode.Web : RecorderOrPickerMode.Desktop;

        public ReactiveCommand<Unit, Unit> StartSelectionCommand { get; }

        public EmptyViewModel(IElementPickerFactory pickerFactory, IRecorderApplicationOptions options)
        {
            var modes = pickerFactory.GetRegisteredModes().ToArray();
            IsWebAvailable = modes.Contains(RecorderOrPickerMode.Web);
            IsDesktopAvailable = modes.Contains(RecorderOrPickerMode.Desktop);
            // Web is chosen only when it is registered and is either the startup mode or the only
            // one of the two available. With both registered and Desktop at startup this gives
            // Desktop, and with neither registered Mode is Desktop.
            UseWebProvider = IsWebAvailable && (options.StartupRecorderPickerMode == RecorderOrPickerMode.Web || !IsDesktopAvailable);
            StartSelectionCommand = ReactiveCommand.Create(() => { });
        }
    }
}
