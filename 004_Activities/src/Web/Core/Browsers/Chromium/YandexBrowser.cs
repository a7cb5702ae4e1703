/*
 * The public constructors start through Init on a per-user pipe name and can navigate at once. The
 * static attach methods find an open tab by its title or address and wrap the tab id and the pipe
 * that the lookup returned. Unlike the Firefox handle, this one can produce an identifier.
 */
using BR.Serialization;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// Yandex Browser driven through the suite's extension, by way of <see cref="Activities.Web.Core.CoreBrowsers.YandexCoreBrowser"/>.
/// </summary>
public sealed class YandexBrowser : ChromiumBrowser
{
    internal const string IncognitoArg = "--incognito";

    private const string BrowserNameConst = "Yandex";

    /// <summary>
    /// Built once from the base class's UserName, so each user name gets its own pipe.
    /// </summary>
    private static string DefaultPipeName { get; } = $"yandexMessagingPipe_{UserName}";

    public YandexBrowser(string launchArgs, CancellationToken cancellationToken)
    {
        Init(DefaultPipeName, launchArgs, IncognitoArg, cancellationToken);
    }

    public YandexBrowser(string launchArgs, string url, int timeout_ms, CancellationToken cancellationToken)
        : this(launchArgs, cancellationToken)
    {
        // Runs after Init from the chained constructor. timeout_ms is in milliseconds.
        Navigate(url, timeout_ms);
    }

    /// <summary>
    /// Sets only the tab and the pipe, and skips Init. It is internal rather than private.
    /// </summary>
    internal YandexBrowser(int tabId, string pipeName)
    {
        TabId = tabId;
        CurrentPipeName = pipeName;
    }

    public override string BrowserName => BrowserNameConst;

    /// <summary>
    /// The executable name differs between Windows and other systems.
    /// </summary>
    public override string ProcessName => OperatingSystem.IsWindows() ? "browser.exe" : "yandex-browser-stable";

    /// <summary>Attaches to the tab whose title is <paramref name="tabHeader"/>.</summary>
    public static async Task<YandexBrowser> AttachByTabHeaderAsync(string tabHeader, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var result = await GetTabIdByHeaderAsync(DefaultPipeName, BrowserNameConst, tabHeader, timeout, cancellationToken).ConfigureAwait(false);
        return new YandexBrowser(result.tabId, result.messageService);
    }

    /// <summary>Attaches to the tab whose address is <paramref name="tabUrl"/>, or contains it unless <paramref name="exactMatch"/>.</summary>
    public static async Task<YandexBrowser> AttachByTabUrlAsync(string tabUrl, bool exactMatch, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        var result = await GetTabIdByUrlAsync(DefaultPipeName, BrowserNameConst, tabUrl, exactMatch, timeout, cancellationToken).ConfigureAwait(false);
        return new YandexBrowser(result.tabId, result.messageService);
    }

    /// <summary>
    /// The identifier keeps the tab id and pipe name, the same two values the internal constructor
    /// takes.
    /// </summary>
    public override ISerializableIdentifier<ChromiumBrowser> GetIdentifier() => new YandexBrowserIdentifier(TabId, CurrentPipeName);
}
