using System.Diagnostics;
using Activities.Web.Core.CoreBrowsers;
using Activities.Web.Core.EventCatcher;
using BR.Enums;
using Web.Core;
using Web.Core.VisualProvider;

namespace Activities.Web.Core;

/// <summary>
/// Picks and finds elements in a browser of one kind, driven through the suite's extension.
/// </summary>
public abstract class CoreBrowserProvider(BrowserType browserType) : WebVisualProviderBase
{
    /// <summary>Whether a process of the browser runs.</summary>
    public override bool IsAvailable => IsRunning(AttachToActiveTab().ProcessName);

    /// <summary>
    /// Catches the user's clicks in the browser and gives the XPath of the element of the first
    /// one; null when the pick is cancelled.
    /// </summary>
    public override async Task<WebElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken)
    {
        using var selector = new CoreBrowserElementSelector();
        selector.Start(calledFromRecorder: false, browserType);
        try
        {
            await foreach (var caught in selector.Events.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                if (caught.EventType == EventType.Click && !string.IsNullOrEmpty(caught.XPathToElement))
                {
                    return new WebElementData(caught.XPathToElement);
                }
            }

            return null;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return null;
        }
        finally
        {
            selector.Stop();
        }
    }

    /// <summary>The elements that <paramref name="xpath"/> finds in the browser's active tab, in all its frames.</summary>
    public override async Task<IReadOnlyCollection<WebElement>> GetElementsByXPathAsync(string xpath, CancellationToken cancellationToken)
    {
        var browser = AttachToActiveTab();
        return await Task.Run(
            () => browser.FindElements(xpath, ElementSearchBy.XPath, 0, cancellationToken.ThrowIfCancellationRequested, cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    protected static bool IsRunning(string processName)
        => Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)).Length > 0;

    /// <summary>The browser on its active tab (tab id 0); nothing is launched.</summary>
    private ChromeCoreBrowser AttachToActiveTab() => browserType switch
    {
        BrowserType.Firefox => new FirefoxCoreBrowser(),
        BrowserType.Yandex => new YandexCoreBrowser(),
        _ => ChromeCoreBrowser.AttachToActiveTab()
    };
}
