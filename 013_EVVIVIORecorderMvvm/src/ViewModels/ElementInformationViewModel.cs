using BR.XPath;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace EVVIVIO.Recorder.Mvvm.ViewModels
{
    /// <summary>The picked element, as the picker window shows it.</summary>
    public partial class ElementInformationViewModel : ReactiveObject
    {
        [Reactive]
        public partial XPathSettings XPathSettings { get; set; }

        public ElementInformationViewModel()
        {
            XPathSettings = new XPathSettings();
        }
    }
}
