using EVVIVIO.GPT.Engine.Core;

using System.Threading;

using Web.Core;

namespace Activities.SmartWeb.Helpers;
internal sealed class HtmlElementManager
{
    private readonly WebBrowser _browser;
    private readonly int _executionDelayInMilliseconds;
    private readonly List<HtmlElement> _cacheElements = new List<HtmlElement>();

    public HtmlElementManager(WebBrowser browser, int executionDelayInMilliseconds)
    {
        _browser = browser ?? throw new ArgumentNullException(nameof(browser));
        // Zero or negative delays throw. The value is passed as the wait time to every
        // FindElements call.
        if (executionDelayInMilliseconds <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(executionDelayInMilliseconds), "Must be more then zero");
        }

        _executionDelayInMilliseconds = executionDelayInMilliseconds;
    }

    public HtmlElement[] GetHtmlElements(CancellationToken cancellationToken)
    {
        // Fills the cache only while it is empty, so a page that yields no elements is read again
        // on the next call.
        if (!_cacheElements.Any())
        {
            FillCache(cancellationToken);
        }

        // ToArray returns a copy, so callers cannot change the cached list.
        return _cacheElements.ToArray();
    }

    public WebElement? GetWebElement(string id, CancellationToken cancellationToken)
    {
        // Only Ids taken from this instance's cache can be found. Any other Id returns null.
        HtmlElement? element = _cacheElements.FirstOrDefault(x => x.Id == id);
        if (element == null)
        {
            return null;
        }

        List<WebElement?> machedWebElements = _browser.FindElements(
                element.XPath,
                ElementSearchBy.XPath,
                _executionDelayInMilliseconds,
                delayAction: () => { },
                cancellationToken);

        // A single match is returned without further checks.
        if (machedWebElements.Count == 1)
        {
            return machedWebElements.First();
        }

        // Each candidate's subtree is fetched again through the JS function. CompareXPaths treats
        // a segment without an index as index 1, so "div" and "div[1]" count as equal.
        foreach (WebElement webElement in machedWebElements)
        {
            if (GetChildHtmlElements(webElement).Any(x =>
                            element.Type.Equals(x.Type) &&
                            element.Parent.Equals(x.Parent) &&
                            XPathHelper.CompareXPaths(element.XPath, x.XPath)))
            {
                return webElement;
            }
        }

        // Reached when there are no matches at all, or when no candidate's subtree contains the
        // cached element.
        return null;
    }

    /// <summary>
    /// Collects all items into the cache.
    /// </summary>
    private void FillCache(CancellationToken cancellationToken)
    {
        foreach (WebElement webElement in _browser.FindElements(
                            "/*",
                            ElementSearchBy.XPath,
                            _executionDelayInMilliseconds,
                            delayAction: () => { },
                            cancellationToken))
        {
            HtmlElement[] items = GetChildHtmlElements(webElement);
            _cacheElements.AddRange(items);
        }
    }

    /// <summary>
    /// Returns all HTML items recursively with getting HTML via JS function.
    /// </summary>
    /// <param name="webElement">The web element.</param>
    /// <returns>The array of HTML items.</returns>
    public static HtmlElement[] GetChildHtmlElements(WebElement webElement) =>
        GetChildHtmlElementsAsync(webElement, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>
    /// Returns all HTML items recursively with getting HTML via JS function.
    /// </summary>
    /// <param name="webElement">The web element.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The array of HTML items.</returns>
    public static async Task<HtmlElement[]> GetChildHtmlElementsAsync(WebElement webElement, CancellationToken cancellationToken)
    {
        string jsCode = Properties.FileResources.jsFunctions;

        // Task.Run observes the token only before the task starts. A MemberCall that is already
        // running is not interrupted.
        string result = await Task.Run(
            () => webElement.MemberCall(jsCode),
            cancellationToken).ConfigureAwait(false);

        HtmlElement[] htmlElements = HtmlElement.GetHtmlElements(result);

        foreach (HtmlElement element in htmlElements)
        {
            // Every call creates fresh GUIDs, so reading the same element twice gives different
            // Ids.
            element.Id = Guid.NewGuid().ToString();
        }

        return htmlElements;
    }
}
