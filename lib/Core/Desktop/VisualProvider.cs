using BR.Enums;

namespace VisualProvider
{
    /// <summary>An element that a provider found or picked.</summary>
    public interface IVisualElement
    {
    }

    /// <summary>An element that a provider can describe by an XPath.</summary>
    public interface IVisualElementXPath
    {
    }

    /// <summary>A picked element: its XPath and a PNG screenshot of it in base64.</summary>
    public class VisualElementData
    {
        public VisualElementData(string xpath)
        {
            XPath = xpath;
        }

        public string XPath { get; }

        public string ScreenShotBase64 { get; set; } = string.Empty;
    }

    /// <summary>Lets the user pick an element on screen.</summary>
    public interface IVisualProvider
    {
        /// <summary>The picked element, or null when the user cancels.</summary>
        Task<VisualElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default);
    }

    /// <summary>Finds elements by XPath and turns picked elements into XPath settings.</summary>
    public interface IVisualProviderXPath
    {
        BR.XPath.XPathSettings? ConvertElementDataToXPath(VisualElementData data);

        VisualElementData GetVisualElementData(IVisualElementXPath visualElement);

        Task<IVisualElement?> GetElementByXPathAsync(string xpath, CancellationToken cancellationToken = default);

        Task<IReadOnlyCollection<IVisualElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken = default);
    }

    /// <summary>Lists the roots of the element tree, one for each application.</summary>
    public interface IVisualTreeProvider
    {
        Task<IReadOnlyList<IVisualElement>> GetVisualTreeRootsAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>Picks the elements of a structure, such as the cells of a table.</summary>
    public interface IVisualProviderScraper
    {
        Task<IEnumerable<BR.XPath.XPathSettings>> SelectStructElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default);
    }

    /// <summary>Tells which element is highlighted while the user picks.</summary>
    public interface IVisualProviderHighlightEvents
    {
        event EventHandler<IVisualElement> ElementHighlighted;

        event EventHandler HighlightStopped;
    }
}

namespace BR.Enums
{
    /// <summary>How an element is picked.</summary>
    public class ElementSelectorOptions
    {
    }
}
