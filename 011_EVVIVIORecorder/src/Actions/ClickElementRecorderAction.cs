using Activities.Desktop.Core;

using BR.XPath;

namespace EVVIVIO.Recorder.Actions
{
    /// <summary>A click on the element that <see cref="XPathSettings"/> finds.</summary>
    public sealed class ClickElementRecorderAction : RecorderAction
    {
        public MouseClickType ClickType { get; init; }

        public XPathSettings XPathSettings { get; set; } = new();
    }
}
