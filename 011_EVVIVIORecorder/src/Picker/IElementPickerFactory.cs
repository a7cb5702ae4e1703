/*
 * Lists the modes that have pickers and creates an element picker for a given mode.
 */
using BR.Recorder;

using System.Collections.Generic;

namespace EVVIVIO.Recorder.Picker
{
    public interface IElementPickerFactory
    {
        IEnumerable<RecorderOrPickerMode> GetRegisteredModes();

        IElementPicker Create(RecorderOrPickerMode pickerMode);
    }
}
