using System.Drawing;

namespace Web.Core
{
    /// <summary>How an element is looked for on a page.</summary>
    public enum ElementSearchBy
    {
        Id,
        Class,
        Name,
        XPath
    }

    /// <summary>The browsers that the suite's extension runs in, and those the recorder tells apart.</summary>
    public enum BrowserType
    {
        Chrome,
        Firefox,
        Yandex,
        Edge,
        Electron
    }

    /// <summary>Where a browser step runs: here, or in a remote Citrix session.</summary>
    public enum RuntimerKind
    {
        None,
        Citrix
    }

    /// <summary>What the user did on a page while the browser catches events.</summary>
    public enum EventType
    {
        None,
        Click,
        Keyup
    }

    /// <summary>A click or a key the user made on a page, with the element it was made on.</summary>
    public class CatchEventArgs(EventType eventType) : EventArgs
    {
        public EventType EventType { get; } = eventType;

        public string? URL { get; set; }

        public string? ElementId { get; set; }

        public string? ElementClass { get; set; }

        public string? ElementName { get; set; }

        public string? FullHTML { get; set; }

        public string? XPathToElement { get; set; }

        public string? AbsoluteXPathToElement { get; set; }

        public string? Keys { get; set; }
    }

    /// <summary>Catches the user's clicks and keys in a browser, for the recorder and the picker.</summary>
    public interface IElementSelector : IDisposable
    {
        System.Threading.Channels.ChannelReader<CatchEventArgs> Events { get; }

        void Start(bool calledFromRecorder, BrowserType browserType);

        void Stop();
    }

    /// <summary>
    /// A browser tab that a robot drives: navigation, tabs, scripts and the search for elements.
    /// </summary>
    public abstract class WebBrowser
    {
        public abstract string URL { get; }

        public virtual string BrowserName => "Chrome";

        /// <summary>The name of the browser's process.</summary>
        public virtual string ProcessName => OperatingSystem.IsWindows() ? "chrome.exe" : "chromium";

        public abstract void Navigate(string url, int timeoutMilliseconds);

        public abstract void GoBack(int timeoutMilliseconds);

        public abstract void GoForward(int timeoutMilliseconds);

        public abstract void RefreshPage(int timeoutMilliseconds);

        public abstract void WaitLoad(CancellationToken ct = default, int timeoutMilliseconds = 15_000);

        /// <summary>Closes the tab.</summary>
        public abstract void Close();

        /// <summary>Runs a script in the page and returns its result as text.</summary>
        public abstract string ExecuteJSCode(string jscode, int timeoutMs);

        public abstract string GetHTML();

        /// <summary>The HTML of each frame of the page.</summary>
        public virtual string[] GetFramesHtml() => [GetHTML()];

        public abstract void CreateTab();

        public abstract void SwitchToTab(string tabTitle);

        /// <summary>The titles of the open tabs.</summary>
        public abstract IReadOnlyList<string> GetOpenedTabs();

        /// <summary>
        /// The first element found by <paramref name="path"/> within the timeout;
        /// <paramref name="delayAction"/> runs between tries, so that a paused or stopped run can
        /// wait or end the search.
        /// </summary>
        public abstract WebElement FindElement(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action delayAction, CancellationToken ct = default);

        public abstract List<WebElement> FindElements(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action delayAction, CancellationToken ct = default);

        /// <summary>Closes the whole browser.</summary>
        public abstract void CloseBrowser();

        /// <summary>An address with a scheme: "http://" is put before one that has none.</summary>
        protected static string GuardUrl(string url)
            => string.IsNullOrWhiteSpace(url) || url.Contains("://") || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)
                ? url
                : "http://" + url;
    }

    /// <summary>An element of a page that a robot acts on.</summary>
    public abstract class WebElement : global::VisualProvider.IVisualElement
    {
        public abstract void Click(int timeout_ms = 10000, CancellationToken ct = default);

        /// <summary>Two clicks in a row.</summary>
        public virtual void DoubleClick(int timeout_ms = 10000, CancellationToken ct = default)
        {
            Click(timeout_ms, ct);
            Click(timeout_ms, ct);
        }

        public abstract void Highlight(int duration_ms);

        public abstract string GetText();

        /// <summary>The text inside the element; the same as <see cref="GetText"/> unless a browser tells them apart.</summary>
        public virtual string GetInnerText() => GetText();

        public abstract string GetProperty(string propertyName);

        public abstract void SendKeys(string text);

        /// <summary>Selects the element, an option of a list.</summary>
        public abstract void SelectOption();

        public abstract List<WebElement> GetChildElements();

        /// <summary>The element and all the elements inside it.</summary>
        public abstract List<WebElement> All();

        /// <summary>The element's place on the screen.</summary>
        public abstract Rectangle GetAbsolutePosition(int timeout_ms);

        /// <summary>Runs a script on the element (named <c>element</c> in it) and returns its result.</summary>
        public abstract string MemberCall(string customFunction);
    }
}

namespace Web.Core.Enums
{
    public enum SeleniumBrowserType
    {
        Chrome,
        Firefox,
        Edge,
        EdgeChromium,
        InternetExplorer,
        Opera,
        Yandex
    }
}

namespace Web.Core.Helpers
{
    using System.Text.RegularExpressions;

    public static class RegexHelpers
    {
        /// <summary>A whole-text match for a query where * stands for any text and ? for one character.</summary>
        public static Regex CreateRegexFromWildcardQuery(string query)
            => new("^" + Regex.Escape(query).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
    }
}
