using BR.Recorder;
using BR.XPath;

namespace EVVIVIO.Recorder.Rpc.Messages
{
    /// <summary>The picked element: its XPath as the user left it, and where it was picked.</summary>
    public sealed class PickerElementMessage
    {
        public RecorderOrPickerMode PickerMode { get; set; }

        public XPathSettings XPathSettings { get; set; } = new();
    }
}
