/*
 * The public constructors start through Init on a per-user pipe name and can navigate at once. The
 * static attach methods look up an open tab by its title or address and wrap the tab id and the
 * pipe that the lookup returned. Only the name, process name, private-window switch and pipe name
 * differ from ChromiumBrowser.
 */
using BR.Serialization;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// Firefox driven through the suite's extension, by way of <see cref="Activities.Web.Core.CoreBrowsers.FirefoxCoreBrowser"/>.
/// </summary>
public sealed class FirefoxBrowser : ChromiumBrowser
{
    internal const string IncognitoArg = "-private-window";

    private const string BrowserNameConst = "Firefox";

    /// <summary>
    /// Built once from the base class's UserName, so each user name gets its own pipe.
    /// </summary>
    private static string DefaultPipeName { get; } = $"firefoxMessagingPipe_{UserName}";

    public FirefoxBrowser(string launchArgs, CancellationToken cancellationToken)
    {
        Init(DefaultPipeName, launchArgs, IncognitoArg, cancellationToken);
    }

    public FirefoxBrowser(string launchArgs, string url, int timeout_ms, CancellationToken cancellationToken)
        : this(launchArgs, cancellationToken)
    {
        // Runs after Init from the chained constructor. timeout_ms is in milliseconds.
        Navigate(url, timeout_ms);
    }

    /// <summary>
    /// Sets only the tab and the pipe, and skips Init.
    /// </summary>
    private FirefoxBrowser(int tabId, string pipeName)
    {
        TabId = tabId;
        CurrentPipeName = pipeName;
    }

    public override string BrowserName => BrowserNameConst;

    public override string ProcessName => OperatingSystem.IsWindows() ? "firefox.exe" : "firefox";

    /// <summary>Attaches to the tab whose title is <paramref name="tabHeader"/>.</summary>
    public static async Task<FirefoxBrowser> AttachByTabHeaderAsync(string tabHeader, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var result = await GetTabIdByHeaderAsync(DefaultPipeName, BrowserNameConst, tabHeader, timeout, cancellationToken).ConfigureAwait(false);
        return new FirefoxBrowser(result.tabId, result.messageService);
    }

    /// <summary>Attaches to the tab whose address is <paramref name="tabUrl"/>, or contains it unless <paramref name="exactMatch"/>.</summary>
    public static async Task<FirefoxBrowser> AttachByTabUrlAsync(string tabUrl, bool exactMatch, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var result = await GetTabIdByUrlAsync(DefaultPipeName, BrowserNameConst, tabUrl, exactMatch, timeout, cancellationToken).ConfigureAwait(false);
        return new FirefoxBrowser(result.tabId, result.messageService);
    }

    /// <summary>
    /// Firefox handles cannot give an identifier, so this always throws NotSupportedException.
    /// </summary>
    public override ISerializableIdentifier<ChromiumBrowser> GetIdentifier() => throw new NotSupportedException("This browser instance does not support serialization.");
}
