namespace Activities.Web.Core.CoreBrowsers;

/// <summary>
/// Builds a CoreBrowser step by step: which browser, how to launch it or which tab to attach to.
/// </summary>
public interface ICoreBrowserBuilder
{
    ICoreBrowserBuilder SetCancellationToken(CancellationToken cancellationToken);

    ICoreBrowserBuilder SetLaunchArguments(string? launchArguments);

    ICoreBrowserBuilder SetTabHeader(string? tabHeader);

    ICoreBrowserBuilder SetTabUrl(string? tabUrl);

    /// <summary>Milliseconds for the launch and for the first page.</summary>
    ICoreBrowserBuilder SetTimeout(int timeout);

    /// <summary>The page opened once the browser is ready.</summary>
    ICoreBrowserBuilder SetUrl(string? url);

    /// <summary>Attaches to this tab instead of launching a browser.</summary>
    ICoreBrowserBuilder SetTabId(int tabId);

    ICoreBrowserBuilder UseIncognito();

    ICoreBrowserBuilder UseChrome();

    ICoreBrowserBuilder UseFirefox();

    ICoreBrowserBuilder UseYandex();

    Task<global::Web.Core.WebBrowser> BuildAsync();
}
