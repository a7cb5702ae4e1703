using Activities.Web.Chromium.Core.Properties;
using Activities.Web.Core.CoreBrowsers;
using Activities.Web.Core.HostExchangeData;
using BR.Extensions;
using BR.Serialization;
using Evvivio.Common.Extensions;
using Evvivio.Common.JsonServices;
using EvvivioRpa.Helpers.Pipes.Services;
using Splat;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// A tab of a browser driven through the suite's extension. The older browsers
/// (<see cref="ChromeBrowser"/>, <see cref="FirefoxBrowser"/>, <see cref="YandexBrowser"/>) once
/// had a named pipe of their own; they now hand every call to the CoreBrowser of their kind, over
/// the same <see cref="IWebHostMessageService"/>, and keep the pipe name only as a name. The
/// CoreBrowsers derive from this class and override the calls themselves.
/// </summary>
public abstract class ChromiumBrowser : WebBrowser
{
    private const int LaunchTimeout = 15_000;

    private static readonly TimeSpan DefaultAttachTimeout = TimeSpan.FromSeconds(15);

    private ChromeCoreBrowser? _core;

    /// <summary>The tab that the calls act on; 0 for the active tab.</summary>
    public int TabId { get; set; }

    protected static string UserName => Environment.UserName;

    protected string CurrentPipeName { get; set; } = string.Empty;

    public override string URL => Call(core => core.URL);

    public override void Navigate(string url, int timeoutMilliseconds) => Call(core => core.Navigate(url, timeoutMilliseconds));

    public override void GoBack(int timeoutMilliseconds) => Call(core => core.GoBack(timeoutMilliseconds));

    public override void GoForward(int timeoutMilliseconds) => Call(core => core.GoForward(timeoutMilliseconds));

    public override void RefreshPage(int timeoutMilliseconds) => Call(core => core.RefreshPage(timeoutMilliseconds));

    public override void WaitLoad(CancellationToken ct = default, int timeoutMilliseconds = 15_000) => Call(core => core.WaitLoad(ct, timeoutMilliseconds));

    public override void Close() => Call(core => core.Close());

    public override string ExecuteJSCode(string jscode, int timeoutMs) => Call(core => core.ExecuteJSCode(jscode, timeoutMs));

    public override string GetHTML() => Call(core => core.GetHTML());

    public override string[] GetFramesHtml() => Call(core => core.GetFramesHtml());

    public override void CreateTab() => Call(core => core.CreateTab());

    public override void SwitchToTab(string tabTitle) => Call(core => core.SwitchToTab(tabTitle));

    public override IReadOnlyList<string> GetOpenedTabs() => Call(core => core.GetOpenedTabs());

    public override WebElement FindElement(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action delayAction, CancellationToken ct = default)
        => Call(core => core.FindElement(path, searchBy, timeoutMilliseconds, delayAction, ct));

    public override List<WebElement> FindElements(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action delayAction, CancellationToken ct = default)
        => Call(core => core.FindElements(path, searchBy, timeoutMilliseconds, delayAction, ct));

    public override void CloseBrowser() => Call(core => core.CloseBrowser());

    /// <summary>What is saved of this tab so that a later run can attach to it again.</summary>
    public abstract ISerializableIdentifier<ChromiumBrowser> GetIdentifier();

    /// <summary>
    /// Launches the browser and waits until its extension answers. The browser opens a private
    /// window only when <paramref name="launchArguments"/> hold <paramref name="incognitoArg"/>,
    /// and a new window otherwise.
    /// </summary>
    protected void Init(string pipeName, string launchArguments, string incognitoArg, CancellationToken cancellationToken)
    {
        CurrentPipeName = pipeName;
        var core = CreateCore();
        core.InitAsync(launchArguments, launchArguments?.Contains(incognitoArg) == true ? incognitoArg : null!, LaunchTimeout, cancellationToken)
            .GetTaskResultSync();
        TabId = core.TabId;
    }

    /// <summary>The tab whose title is <paramref name="tabHeader"/>; it becomes the active one.</summary>
    protected static async Task<(int tabId, string messageService)> GetTabIdByHeaderAsync(string pipeName, string browserName, string tabHeader, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var service = Locator.Current.GetRequiredService<IWebHostMessageService>();
        var function = new GetTabIdByTabHeaderFunction(service.GetInstanceId(), 0, (int)AttachTimeout(timeout).TotalMilliseconds)
        {
            TabHeader = tabHeader
        };

        var tabId = await FindTabAsync(service, function, timeout, cancellationToken).ConfigureAwait(false);
        return tabId >= 0
            ? (tabId, pipeName)
            : throw new InvalidOperationException(string.Format(Properties.Resources.Error_TabIsNotFound, browserName));
    }

    /// <summary>The tab whose address is <paramref name="tabUrl"/>, or contains it unless <paramref name="exactMatch"/>.</summary>
    protected static async Task<(int tabId, string messageService)> GetTabIdByUrlAsync(string pipeName, string browserName, string tabUrl, bool exactMatch, TimeSpan timeout, CancellationToken cancellationToken)
    {
        var service = Locator.Current.GetRequiredService<IWebHostMessageService>();
        var function = new GetTabIdByTabUrlFunction(service.GetInstanceId(), 0, (int)AttachTimeout(timeout).TotalMilliseconds)
        {
            TabUrl = tabUrl,
            ExactMatch = exactMatch
        };

        var tabId = await FindTabAsync(service, function, timeout, cancellationToken).ConfigureAwait(false);
        return tabId >= 0 ? (tabId, pipeName) : throw new AttachToTabUrlException();
    }

    protected static (int tabId, string messageService) GetActiveTabId(string pipeName, string browserName)
    {
        var service = Locator.Current.GetRequiredService<IWebHostMessageService>();
        using var cancel = new CancellationTokenSource(DefaultAttachTimeout);
        var function = new GetActiveInfoFunction(service.GetInstanceId(), 0, (int)DefaultAttachTimeout.TotalMilliseconds);
        var reply = service.SendMessageAndWaitAsync(function.ToJsonString(), cancel.Token).GetTaskResultSync();

        return reply["tabId"].TryGetInt32(out var tabId)
            ? (tabId, pipeName)
            : throw new CoreBrowserException(ChromiumResources.WebHost_Error_Connection);
    }

    /// <summary>The id the extension answers with; -1 when no tab matched. Its error text is thrown.</summary>
    private static async Task<int> FindTabAsync(IWebHostMessageService service, AbstractFunction function, TimeSpan timeout, CancellationToken cancellationToken)
    {
        using var cancel = cancellationToken.WithTimeout(AttachTimeout(timeout));
        var reply = await service.SendMessageAndWaitAsync(function.ToJsonString(), cancel.Token).ConfigureAwait(false);
        if (reply["message"].TryGetInt32(out var tabId))
        {
            return tabId < 0 ? -1 : tabId;
        }

        throw new CoreBrowserException(reply["message"].GetString() ?? ChromiumResources.ChromiumBrowser_Error_ServerIsNotAvailible);
    }

    /// <summary>The old attach calls may pass no timeout at all.</summary>
    private static TimeSpan AttachTimeout(TimeSpan timeout) => timeout > TimeSpan.Zero ? timeout : DefaultAttachTimeout;

    /// <summary>
    /// Runs a call on the CoreBrowser of this kind, on this tab, and takes the tab it ends on
    /// (switching tabs changes it).
    /// </summary>
    private T Call<T>(Func<ChromeCoreBrowser, T> call)
    {
        var core = _core ??= CreateCore();
        core.TabId = TabId;
        try
        {
            return call(core);
        }
        finally
        {
            TabId = core.TabId;
        }
    }

    private void Call(Action<ChromeCoreBrowser> call) => Call(core =>
    {
        call(core);
        return true;
    });

    private ChromeCoreBrowser CreateCore()
    {
        return _core = BrowserName switch
        {
            "Firefox" => new FirefoxCoreBrowser(),
            "Yandex" => new YandexCoreBrowser(),
            _ => new ChromeCoreBrowser()
        };
    }
}
