using EVVIVIO.Recorder.Actions;

using System.Collections.Generic;

namespace EVVIVIO.Recorder.Rpc.Messages
{
    /// <summary>The recorded actions, in the order the user made them.</summary>
    public sealed class RecorderActionsMessage
    {
        public List<RecorderAction> Actions { get; set; } = [];
    }
}
