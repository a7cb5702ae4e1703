/*
 * Drives a browser through a web host message service. Each operation builds a function object for
 * the current TabId, serializes it to JSON, sends it and waits for a JSON reply, then checks that
 * reply's "message" field. The public overrides are blocking wrappers that run the private async
 * methods through TaskExtensions. A newly launched browser needs InitAsync first: it starts the
 * process and retries a connection request until a tab id comes back, which sets TabId and
 * IsBrowserReady. Navigation, refresh and history moves end with WaitLoadAsync, so each one waits
 * for the page and, when the host reports a version, for all frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Activities.Web.Chromium.Core.Properties;
using Activities.Web.Core.HostExchangeData;
using BR.Serialization;
using Evvivio.Common.JsonServices;
using EvvivioRpa.Helpers.Pipes.Services;
using EvvivioRpa.Helpers.Pipes.Services.Exceptions;
using EvvivioRpa.Helpers.Processes;
using Polly;
using Splat;
using Evvivio.Common.Extensions;
using Web.Core.Browsers.Chromium;

namespace Activities.Web.Core.CoreBrowsers;

public class CoreBrowser : ChromiumBrowser
{
    #region Fields

    /// <summary>
    /// Resolved once from the Splat locator when the type is initialized and shared by every
    /// instance and subclass; every host request goes through it.
    /// </summary>
    protected static readonly IWebHostMessageService webHostMessageService = Locator.Current.GetRequiredService<IWebHostMessageService>();

    protected static string DefaultPipeName { get; } = $"chromeMessagingPipe_{UserName}";

    /// <summary>
    /// Each connection attempt in InitAsync is cut off after this span and then retried.
    /// </summary>
    private static readonly TimeSpan ReinitializeBrowserTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Milliseconds InitAsync waits after starting the process before its first connection attempt.
    /// </summary>
    private const int PostBrowserStartDelay = 2_000;

    /// <summary>
    /// Milliseconds used as both the token timeout and the host timeout when CloseAsync runs with
    /// force set.
    /// </summary>
    private const int ForceCloseBrowserDelay = 1_000;

    #endregion


    #region Properties

    /// <summary>
    /// Set by InitializeBrowserAsync once a tab id arrives, or by CoreBrowserBuilder when it
    /// attaches to an existing tab; InitAsync returns at once while it is true.
    /// </summary>
    public bool IsBrowserReady { get; set; }

    /// <summary>
    /// Each read makes a blocking host round trip through GetUrlAsync.
    /// </summary>
    public override string URL => GetUrlAsync().GetTaskResultSync();

    public override string BrowserName { get; }

    public override string ProcessName { get; }

    #endregion


    #region Public Methods

    public virtual void RunBrowser(string launchArguments, string incognitoArg)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// InitAsync calls this to start the process, so a subclass must override it, as
    /// FirefoxCoreBrowser does.
    /// </summary>
    public virtual Process RunCoreBrowser(string launchArguments, string incognitoArg)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Like the other synchronous overrides below, this blocks until the async version ends and
    /// rethrows its exception through TaskExtensions.
    /// </summary>
    public override void Navigate(string url, int timeoutMilliseconds)
    {
        NavigateAsync(url, timeoutMilliseconds).TaskRunSync();
    }

    public override void GoBack(int timeoutMilliseconds)
    {
        GoBackAsync(timeoutMilliseconds).TaskRunSync();
    }

    public override void GoForward(int timeoutMilliseconds)
    {
        GoForwardAsync(timeoutMilliseconds).TaskRunSync();
    }

    public override void RefreshPage(int timeoutMilliseconds)
    {
        RefreshPageAsync(timeoutMilliseconds).TaskRunSync();
    }

    public override void WaitLoad(CancellationToken ct = default(CancellationToken), int timeoutMilliseconds = 15_000)
    {
        WaitLoadAsync(ct, timeoutMilliseconds).TaskRunSync();
    }

    public override void Close()
    {
        CloseAsync().TaskRunSync();
    }

    public override string ExecuteJSCode(string jscode, int timeoutMs)
    {
        return ExecuteJsCodeAsync(jscode, timeoutMs).GetTaskResultSync();
    }

    public override string GetHTML()
    {
        return GetHtmlAsync().GetTaskResultSync();
    }

    public override string[] GetFramesHtml()
    {
        return GetFramesHtmlAsync().GetTaskResultSync();
    }

    public override void CreateTab()
    {
        CreateTabAsync().TaskRunSync();
    }

    public override void SwitchToTab(string tabTitle)
    {
        SwitchToTabAsync(tabTitle).TaskRunSync();
    }

    public override IReadOnlyList<string> GetOpenedTabs()
    {
        return GetOpenedTabsAsync().GetTaskResultSync();
    }

    public async Task<bool> InitAsync(string launchArguments, string incognitoArg, int timeout, CancellationToken cancellationToken)
    {
        // A browser that is already ready is not launched again.
        if(IsBrowserReady)
            return IsBrowserReady;

        // The timeout token covers the start-up delay and every retry; linking it with the
        // caller's token lets either one end the wait.
        using var cts = new CancellationTokenSource(timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token);

        // The connection request is built once, with tab 0 and a 15000 ms host timeout, and the
        // same text is resent on each attempt.
        var function = new GetActiveInfoFunction(webHostMessageService.GetInstanceId(), 0, 15_000);
        var connectionToken = function.ToJsonString();
        RunCoreBrowser(launchArguments, incognitoArg);

        await Task.Delay(PostBrowserStartDelay, linkedCts.Token);

        try
        {
            // Polly's timeout policy cancels the attempt's token after one second and throws
            // TimeoutRejectedException.
            var first = Polly.Policy.TimeoutAsync(ReinitializeBrowserTimeout);

            // Retries any failure except cancellation with no limit, so attempts repeat until the
            // linked token is cancelled.
            var second = Policy.Handle<Exception>(ex => ex is not OperationCanceledException)
                .Or<Polly.Timeout.TimeoutRejectedException>()
                .RetryForeverAsync();

            // Retry wraps the timeout, so the one-second limit applies to each attempt separately,
            // not to the whole loop.
            var policyWrap = Policy.WrapAsync(second, first);

            // InitializeBrowserAsync has already set TabId; this assignment stores the same value.
            TabId = await policyWrap.ExecuteAsync(async c =>
            {
                return await InitializeBrowserAsync(connectionToken, c);
            }, linkedCts.Token);
        }
        catch (WebHostConnectException)
        {
            throw new CoreBrowserException(ChromiumResources.WebHost_Error_Connection);
        }

        return IsBrowserReady;
    }

    public override ISerializableIdentifier<ChromiumBrowser> GetIdentifier() => throw new NotSupportedException("This browser instance does not support serialization.");

    #endregion


    #region Private Methods

    /// <summary>
    /// Makes one connection attempt: it waits for the page to load, sends the prepared request and
    /// reads an integer "tabId" from the reply. A reply without one throws, and the retry loop in
    /// InitAsync treats that as a failed attempt.
    /// </summary>
    private async Task<int> InitializeBrowserAsync(string message, CancellationToken cancellationToken)
    {
        await WaitLoadAsync(cancellationToken);

        var response = await webHostMessageService.SendMessageAndWaitAsync(message, cancellationToken);

        // If the reply text lacks "tabId", the request is sent once more before the field is read.
        if (!response.ToString().Contains("tabId"))
        {
            response = await webHostMessageService.SendMessageAndWaitAsync(message, cancellationToken);
        }

        if (response["tabId"].TryGetInt32(out var tabId))
        {
            TabId = tabId;
            IsBrowserReady = true;
            return TabId;
        }

        throw new CoreBrowserException("Connection failure.");
    }

    private async Task<IReadOnlyList<string>> GetOpenedTabsAsync()
    {
        using var defaultCancel = CreateTimeoutTokenSource();
        var function = new TabGetActiveTabsFunction(webHostMessageService.GetInstanceId(), TabId, 15_000);
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        // "message" holds JSON array text such as [{"title":"A"},{"title":"B"}], which gives
        // ["A","B"]. A missing or empty value gives an empty list, and a null title becomes an
        // empty string.
        response["message"].TryGetString(out var message);

        if (string.IsNullOrEmpty(message))
            return Array.Empty<string>();

        using var jsonTabs = JsonDocument.Parse(message);
        return jsonTabs.RootElement.EnumerateArray()
            .Select(title => title.GetProperty("title").GetString() ?? string.Empty)
            .ToArray();
    }

    private async Task SwitchToTabAsync(string tabTitle)
    {
        using var defaultCancel = CreateTimeoutTokenSource();

        var function = new GetTabIdByTabHeaderFunction(webHostMessageService.GetInstanceId(), TabId, 15_000)
        {
            TabHeader = tabTitle,
        };
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);
        // An integer reply replaces TabId, so later calls target that tab; -1 means no match and
        // throws.
        if (response["message"].TryGetInt32(out var newTabId))
        {
            if (newTabId == -1)
            {
                throw new InvalidOperationException("Ошибка создания вкладки.");
            }

            TabId = newTabId;
        }
        else
        {
            // Any reply that is not an integer is taken as the host's error text.
            response["message"].TryGetString(out string err);
            throw new InvalidOperationException(err);
        }
    }

    private async Task CreateTabAsync()
    {
        using var defaultCancel = CreateTimeoutTokenSource();
        // The reply is not read, and TabId is not changed.
        var function = new CreateTabFunction(webHostMessageService.GetInstanceId(), TabId, 15_000);
        await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);
    }

    private async Task<string[]> GetFramesHtmlAsync()
    {
        using var defaultCancel = CreateTimeoutTokenSource();
        var function = new GetFramesHtmlFunction(webHostMessageService.GetInstanceId(), TabId, 15_000)
        {
            FrameId = 0,
        };
        // The Source variant returns the raw reply text, which is parsed here with JsonDocument.
        var response = await webHostMessageService.SendMessageAndWaitSourceAsync(function.ToJsonString(), defaultCancel.Token);

        using var json = JsonDocument.Parse(response);
        var message = json.RootElement.GetProperty("message");
        // "message" and its "frameId" must both be JSON objects and "totalFramesCount" must be an
        // integer; otherwise the whole raw reply is thrown as the error text.
        if (message.ValueKind != JsonValueKind.Object || message.GetProperty("frameId").ValueKind != JsonValueKind.Object)
        {
            throw new CoreBrowserException(response);
        }

        if (!message.GetProperty("totalFramesCount").TryGetInt32(out var count))
        {
            throw new CoreBrowserException(response);
        }

        // Each frame's HTML string is returned in reply order; null entries become empty strings.
        var result = message.GetProperty("frames").EnumerateArray()
            .Select(frame => frame.GetString() ?? "")
            .ToArray();

        return result;
    }

    private async Task<string> ExecuteJsCodeAsync(string jscode, int timeoutMs)
    {
        // Backslashes are doubled and zero-width spaces are removed before the code is sent, so
        // a\b becomes a\\b.
        jscode = jscode.Replace("\\", "\\\\").Replace("\u200B", string.Empty);
        // Wrapping the code in a function lets it use return, and the newline stops a trailing //
        // comment in the code from hiding the closing brace. For "return 1" the host runs
        // "function func(){ return 1", a newline, then "}; func();".
        jscode = "function func(){ " + jscode + Environment.NewLine + "}; func();";

        // A timeoutMs below 1 falls back to 15000 ms for the wait, while the host request always
        // carries 15000.
        using var defaultCancel = CreateTimeoutTokenSource(timeoutMs);

        var function = new ExecuteJsCodeFunction(webHostMessageService.GetInstanceId(), TabId, 15_000)
        {
            FrameId = 0,
            JsCode = jscode,
        };
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        // A reply counts only if message.frameId exists and message.response.haveError is a
        // boolean; otherwise the generic error is thrown.
        if (response["message"].HasValue && response["message"]["frameId"].HasValue &&
            response["message"]["response"]["haveError"].TryGetBoolean(out var haveError))
        {
            // When haveError is true, the returned text becomes a CoreBrowserException; when
            // false, the text is returned, or an empty string if it is not a string.
            if (haveError)
            {
                response["message"]["response"]["text"].TryGetString(out var message);
                throw new CoreBrowserException(message);
            }

            return response["message"]["response"]["text"].TryGetString(out var result) ? result : string.Empty;
        }

        throw new CoreBrowserException("Error executing JS code.");
    }

    private async Task<string> GetHtmlAsync()
    {
        using var defaultCancel = CreateTimeoutTokenSource();

        var function = new GetHtmlFunction(webHostMessageService.GetInstanceId(), TabId, 15_000)
        {
            FrameId = 0,
        };
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        if (response["message"].HasValue)
            return response["message"]["html"].GetString() ?? string.Empty;

        throw new CoreBrowserException(response["message"].GetString());
    }

    private async Task CloseAsync(bool force = false)
    {
        // Close() calls this without force, so it waits up to 15000 ms; force shortens both the
        // token and the host timeout to ForceCloseBrowserDelay.
        using var defaultCancel = new CancellationTokenSource(force ? ForceCloseBrowserDelay : 15_000);
        var function = new CloseFunction(webHostMessageService.GetInstanceId(), TabId, force ? ForceCloseBrowserDelay : 15_000);

        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);
        // A reply other than "complete" raises no error; the method ends the same way.
        if (response["message"].TryGetString(out var message))
        {
            if (message == "complete")
            {
                return;
            }
        }
    }

    private async Task RefreshPageAsync(int timeoutMilliseconds)
    {
        // One token bounds both the refresh request and the load wait after it, so the wait gets
        // only the time that is left.
        using var defaultCancel = new CancellationTokenSource(timeoutMilliseconds);
        var function = new RefreshPageFunction(webHostMessageService.GetInstanceId(), TabId, timeoutMilliseconds);
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);
        if(response["message"].TryGetString(out var message) && message == "complete")
        {
            await WaitLoadAsync(defaultCancel.Token, timeoutMilliseconds);
            return;
        }

        // Any reply other than the string "complete" throws, with the message text if there is
        // one.
        throw new CoreBrowserException(message);
    }

    private async Task<string> GetUrlAsync()
    {
        using var defaultCancel = CreateTimeoutTokenSource();

        var function = new GetUrlFunction(webHostMessageService.GetInstanceId(), TabId, 15_000);
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        if(response["message"].HasValue)
            return response["message"]["url"].GetString() ?? string.Empty;

        throw new CoreBrowserException(response["message"].GetString());
    }

    protected async Task NavigateAsync(string url, int timeoutMilliseconds)
    {
        using var cts = new CancellationTokenSource(timeoutMilliseconds);

        // GuardUrl runs first, and its result is then escaped for quotes and backslashes: a"b
        // becomes a\"b and it's becomes it\'s.
        url = GuardUrl(url);
        url = url.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");

        // TabId 0 means no tab is known yet, so the active tab's id is fetched first; if the reply
        // has none, navigation goes ahead with 0.
        if (TabId == 0)
        {
            var getActiveInfo = new GetActiveInfoFunction(webHostMessageService.GetInstanceId(), TabId, 15_000);
            var info = await webHostMessageService.SendMessageAndWaitAsync(getActiveInfo.ToJsonString(), cts.Token);
            if(info["tabId"].TryGetInt32(out var tabId))
            {
                TabId = tabId;
            }
        }

        var function = new NavigateFunction(webHostMessageService.GetInstanceId(), TabId, 15_000)
        {
            Url = url,
        };
        var packet = function.ToJsonString();
        var response = await webHostMessageService.SendMessageAndWaitAsync(packet, cts.Token);
        if (response["message"].TryGetString(out var jsResponse))
        {
            if ("complete".Equals(jsResponse))
            {
                // The load wait gets no token, so it runs on its own full timeout rather than the
                // time left on cts.
                await WaitLoadAsync(CancellationToken.None, timeoutMilliseconds);
                return;
            }

            // Other string replies throw; a reply without a string message returns without
            // waiting.
            throw new CoreBrowserException(jsResponse);
        }
    }

    /// <summary>
    /// Waits in two stages. First a WaitLoad request goes to the main frame; then, only when that
    /// reply carries a non-empty "version", a WaitAllFrames request follows, and every frame result
    /// must read "complete".
    /// </summary>
    protected async Task WaitLoadAsync(CancellationToken ct, int timeoutMilliseconds = 15_000)
    {
        var version = default(string?);
        try
        {
            var function = new WaitLoadFunction(webHostMessageService.GetInstanceId(), TabId, timeoutMilliseconds)
            {
                FrameId = 0,
            };
            var message = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), ct);

            // version is read only when message.response is a string.
            if(message["message"]["response"].TryGetString(out var dummy))
            {
                version = message["version"].GetString();
            }
        }
        catch
        {
            // Any failure in the first stage, including cancellation and host errors, is reported
            // as the server being unavailable.
            throw new CoreBrowserException(ChromiumResources.ChromiumBrowser_Error_ServerIsNotAvailible);
        }

        if (!string.IsNullOrEmpty(version))
        {
            // The host request timeout is 1500 ms longer than the wait timeout it carries, so
            // 15000 gives 16500; this leaves room for the host to answer after its own wait ends.
            var function = new WaitAllFramesFunction(webHostMessageService.GetInstanceId(), TabId, timeoutMilliseconds + 1500)
            {
                WaitTimeout = timeoutMilliseconds,
            };
            var packet = function.ToJsonString();
            var response = await webHostMessageService.SendMessageAndWaitSourceAsync(packet, ct);

            using var json = JsonDocument.Parse(response);
            var message = json.RootElement.GetProperty("message");
            // The reply holds either one result object or an array with one result per frame; any
            // value other than "complete" throws.
            if (message.ValueKind == JsonValueKind.Object)
            {

                var variable = message.GetProperty("response").GetString();
                if (variable != "complete")
                {
                    throw new InvalidOperationException();
                }
            }
            else
            {
                foreach (var value in message.EnumerateArray())
                {
                    var variable = value.GetProperty("message").GetProperty("response").GetString();
                    if (variable != "complete")
                    {
                        throw new InvalidOperationException();
                    }
                }
            }
        }
    }

    protected CancellationTokenSource CreateDefaultTimeoutTokenSource()
    {
        return new CancellationTokenSource(15_000);
    }

    #endregion


    #region Helper Methods

    /// <summary>
    /// GoBack and GoForward send the move and then let CheckUrlAsync confirm it and wait for the
    /// load.
    /// </summary>
    private async Task GoBackAsync(int timeout_ms)
    {
        using var defaultCancel = new CancellationTokenSource(timeout_ms);

        var function = new GoBackFunction(webHostMessageService.GetInstanceId(), TabId, timeout_ms);
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        await CheckUrlAsync(timeout_ms, response);
    }

    private async Task GoForwardAsync(int timeout_ms)
    {
        using var defaultCancel = new CancellationTokenSource(timeout_ms);

        var function = new GoForwardFunction(webHostMessageService.GetInstanceId(), TabId, timeout_ms);
        var response = await webHostMessageService.SendMessageAndWaitAsync(function.ToJsonString(), defaultCancel.Token);

        await CheckUrlAsync(timeout_ms, response);
    }

    private async Task CheckUrlAsync(int timeout_ms, JsonObject response)
    {
        // A new token with the full timeout, separate from the one used to send the move.
        using var defaultCancel = new CancellationTokenSource(timeout_ms);

        // When the reply carries "version", the result is fetched with a CheckUrl request after a
        // 500 ms pause, and that reply replaces the first one.
        if (response["version"].HasValue)
        {
            await Task.Delay(500, defaultCancel.Token);
            var function = new CheckUrlFunction(webHostMessageService.GetInstanceId(), TabId, timeout_ms);
            var packet = function.ToJsonString();
            response = await webHostMessageService.SendMessageAndWaitAsync(packet, defaultCancel.Token);
        }

        // Only a string message.response is checked: "complete" leads to a load wait, other text
        // throws, and a reply without it returns without waiting.
        if (response["message"].HasValue && response["message"]["response"].TryGetString(out var jsResponse))
        {
            if ("complete".Equals(jsResponse))
            {
                await WaitLoadAsync(defaultCancel.Token, timeout_ms);
                return;
            }

            throw new CoreBrowserException(jsResponse);
        }
    }

    private CancellationTokenSource CreateTimeoutTokenSource(int timeoutMs = 0)
    {
        // Values below 1 mean no timeout was given: 0 or -5 give 15000 ms, while 500 gives 500 ms.
        return new CancellationTokenSource(timeoutMs >= 1 ? timeoutMs : 15_000);
    }
    #endregion
}
