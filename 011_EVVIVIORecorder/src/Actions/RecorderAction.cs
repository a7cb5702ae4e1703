using BR.Recorder;

namespace EVVIVIO.Recorder.Actions
{
    /// <summary>
    /// One action of the user that the recorder caught; the Studio turns each kind into a step.
    /// </summary>
    public abstract class RecorderAction
    {
        public RecorderOrPickerMode RecorderMode { get; init; }
    }
}
