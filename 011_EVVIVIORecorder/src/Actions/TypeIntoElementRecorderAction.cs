using BR.XPath;

namespace EVVIVIO.Recorder.Actions
{
    /// <summary>Text typed into the element that <see cref="XPathSettings"/> finds.</summary>
    public sealed class TypeIntoElementRecorderAction : RecorderAction
    {
        public string? Text { get; init; }

        public XPathSettings XPathSettings { get; set; } = new();
    }
}
