using BR.Recorder;

namespace EVVIVIO.Recorder.Picker
{
    /// <summary>The picker of one mode.</summary>
    public sealed record ElementPickerRegistration(RecorderOrPickerMode PickerMode, IAbstractFactory<IElementPicker> Factory);
}
