using BR.Engine.Recorder;
using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc.Messages;

namespace Studio.RecorderIntegration;

/// <summary>
/// The Recorder program, run for one job at a time: each call starts it in the call's mode (the options'
/// <see cref="RecorderApplicationOptions.StartupAppMode"/> is set by the call) and completes with what the user sent
/// from it, or with nothing when the user closed it without sending.
/// </summary>
public interface IRecorderApp
{
    /// <summary>The actions recorded; empty when nothing was sent.</summary>
    Task<IReadOnlyList<RecorderAction>> RecordAsync(RecorderApplicationOptions options, CancellationToken cancellationToken);

    /// <summary>The picked element; null when nothing was sent.</summary>
    Task<PickerElementMessage?> PickElementAsync(RecorderApplicationOptions options, CancellationToken cancellationToken);

    /// <summary>The scraped columns; null when nothing was sent.</summary>
    Task<ScraperMessage?> ScrapeAsync(RecorderApplicationOptions options, CancellationToken cancellationToken);
}
