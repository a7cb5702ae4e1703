using System.Linq;
using Avalonia;
using Avalonia.Controls.Documents;

namespace Studio.Controls;

// XPath reuse icon factory. As a rule of thumb, XPath reuse icon is only created once per window open and is never destroyed.
internal sealed class XPathIconFactory : RepresentationItemFactory<InlineUIContainer>
{
    private const string RepresentationXPathIcon = "RepresentationXPathIcon";

    internal XPathIconFactory() { }

    // Either creates a new XPath reuse icon (if none are cached) or reassigns a cached icon.
    internal InlineUIContainer? GetCachedXPathIconOrCreateNew()
    {
        // Prefers an icon already returned to the cache over fetching another one from the
        // resources.
        var xPathIcon = _cachedItems.FirstOrDefault();

        if (xPathIcon is null)
            xPathIcon = CreateXPathIcon();

        // A missing resource or one that is not an InlineUIContainer yields null, and the caller
        // must handle it. Nothing is added to either set in that case.
        if (xPathIcon is null)
            return null;

        _displayedItems.Add(xPathIcon);
        _cachedItems.Remove(xPathIcon);
        return xPathIcon;
    }

    private InlineUIContainer? CreateXPathIcon()
    {
        object? resource = null;
        // Looked up under the current theme variant, so the icon takes the theme active when it is
        // first created. Cached icons are not looked up again.
        Application.Current?.TryGetResource(RepresentationXPathIcon, Application.Current.ActualThemeVariant, out resource);
        return resource as InlineUIContainer;
    }
}
