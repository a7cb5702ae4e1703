using BR.Recorder;

namespace EVVIVIO.Recorder.Actions.Listeners
{
    /// <summary>The listener that records the actions of one mode.</summary>
    public sealed record ActionListenerRegistration(RecorderOrPickerMode RecorderMode, IAbstractFactory<IActionListener> Factory);
}
