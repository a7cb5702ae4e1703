using BR.XPath;

namespace EVVIVIO.Recorder.Picker
{
    /// <summary>A picked element: its XPath, with its screenshot when the picker took one.</summary>
    public sealed record ElementInformation(XPathSettings XPathSettings);
}
