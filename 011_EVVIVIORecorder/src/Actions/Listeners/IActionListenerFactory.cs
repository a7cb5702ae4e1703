/*
 * Lists the recorder modes it can serve and creates a listener for one of them.
 */
using BR.Recorder;

using System.Collections.Generic;

namespace EVVIVIO.Recorder.Actions.Listeners
{
    public interface IActionListenerFactory
    {
        IEnumerable<RecorderOrPickerMode> GetRegisteredModes();

        IActionListener Create(RecorderOrPickerMode recorderMode);
    }
}
