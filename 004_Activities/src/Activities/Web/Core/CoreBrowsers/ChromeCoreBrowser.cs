/*
 * Drives a Chrome browser, or Chromium off Windows, through a web host message service. Each
 * operation is a function object serialized to JSON and sent with the host instance id and a tab
 * id, and the host answers with a JSON message. The static attach methods wait, ask the host for a
 * tab id by title or URL, then build a browser of the requested type bound to that tab. Element
 * searches send a path and a search mode, and wrap each returned element id with its frame id in a
 * ChromiumCoreElement for this tab. RunCoreBrowser starts the process with a Base64 JSON header
 * naming the start URL and host id, and CloseBrowser closes the processes that match ProcessName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Activities.Web.Chromium.Core.Properties;
using Activities.Web.Core.HostExchangeData;
using EvvivioRpa.Helpers;
using Evvivio.Common.Extensions;
using Evvivio.Common.FeatureFlags;
using Evvivio.Common.JsonServices;
using Web.Core;
using Web.Core.Browsers.Chromium;

namespace Activities.Web.Core.CoreBrowsers;

public class ChromeCoreBrowser : CoreBrowser
{
    /// <summary>
    /// Milliseconds each attach method waits, cancellably, before its tab lookup, so an attach call
    /// always takes at least three seconds.
    /// </summary>
    private const int BrowserStartDelay = 3000;
    private const string BrowserNameConst = "Chrome";
    private const string IncognitoArg = "--incognito";

    public override string BrowserName => BrowserNameConst;
    /// <summary>
    /// Serves both as the executable started when EVVIVIO_CHROME_PATH is unset and as the process
    /// name CloseBrowser looks for.
    /// </summary>
    public override string ProcessName => OperatingSystem.IsWindows() ? "chrome.exe" : "chromium";

    /// <summary>
    /// Builds a browser through the parameterless constructor, with no tab lookup and no wait.
    /// </summary>
    public static ChromeCoreBrowser AttachToActiveTab()
    {
        return new ChromeCoreBrowser();
    }

    /// <summary>
    /// Resolves the tab whose header matches tabHeader and returns a T bound to it. T must be
    /// ChromeCoreBrowser, FirefoxCoreBrowser or YandexCoreBrowser; for any other WebBrowser type
    /// the result is null, but only after the wait and lookup have run. The timeout reaches the
    /// host in whole milliseconds, e.g. TimeSpan.FromSeconds(5) becomes 5000, and Convert.ToInt32
    /// throws OverflowException beyond int range.
    /// </summary>
    public static async Task<T> AttachByTabHeaderAsync<T>(string tabHeader, TimeSpan timeout, CancellationToken cancellationToken = default) where T : WebBrowser
    {
        await Task.Delay(BrowserStartDelay, cancellationToken);

        // The lookup is sent with tab id 0 rather than the id of any bound tab.
        var getTabIdByTabHeaderJs = new GetTabIdByTabHeaderFunction(webHostMessageService.GetInstanceId(), 0, Convert.ToInt32(timeout.TotalMilliseconds))
        {
            TabHeader = tabHeader
        };

        var jsonResult = await webHostMessageService.SendMessageAndWaitAsync(getTabIdByTabHeaderJs.ToJsonString(), cancellationToken);
        // TabIdOf throws CoreBrowserException when the host answers with text instead of an
        // integer.
        var newTabId = TabIdOf(jsonResult);
        // A negative id means that no tab has the title.
        if (newTabId < 0)
        {
            // The searched header is formatted into the resource message, so the error names the
            // title that was not found.
            throw new CoreBrowserException(string.Format(global::Web.Core.Properties.Resources.Error_TabIsNotFound, tabHeader));
        }
        // The builder is chosen by exact type equality, so a subclass of one of the three browser
        // types falls through to null.
        var type = typeof(T);
        if (type == typeof(ChromeCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseChrome()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        if (type == typeof(FirefoxCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseFirefox()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        if (type == typeof(YandexCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseYandex()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        return null;
    }

    /// <summary>
    /// Follows the same flow as AttachByTabHeaderAsync, but the host matches tabUrl exactly or
    /// loosely as exactMatch says. A negative answer raises AttachToTabUrlException instead of the
    /// formatted not-found message.
    /// </summary>
    public static async Task<T> AttachByTabUrlAsync<T>(string tabUrl, bool exactMatch, TimeSpan timeout, CancellationToken cancellationToken = default) where T : WebBrowser
    {
        await Task.Delay(BrowserStartDelay, cancellationToken);

        var getTabIdByTabHeaderJs = new GetTabIdByTabUrlFunction(webHostMessageService.GetInstanceId(), 0, Convert.ToInt32(timeout.TotalMilliseconds))
        {
            TabUrl = tabUrl,
            ExactMatch = exactMatch
        };

        var jsonResult = await webHostMessageService.SendMessageAndWaitAsync(getTabIdByTabHeaderJs.ToJsonString(), cancellationToken);
        var newTabId = TabIdOf(jsonResult);
        
        if (newTabId < 0)
        {
            throw new AttachToTabUrlException();
        }
        var type = typeof(T);
        if (type == typeof(ChromeCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseChrome()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        if (type == typeof(FirefoxCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseFirefox()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        if (type == typeof(YandexCoreBrowser))
        {
            return (T)(object)await CoreBrowserBuilder.Instance
                .UseYandex()
                .SetTabId(newTabId)
                .BuildAsync();
        }

        return null;
    }

    /// <summary>
    /// The checkPauseOrCancel callback is not passed on, so a single-element search never calls it.
    /// The result of FindElementAsync is returned synchronously through GetTaskResultSync.
    /// </summary>
    public override WebElement FindElement(
        string path, 
        ElementSearchBy searchBy,
        int timeoutMilliseconds,
        Action checkPauseOrCancel,
        CancellationToken cancellationToken = default)
    {
        return FindElementAsync(path, searchBy, timeoutMilliseconds, cancellationToken).GetTaskResultSync();
    }

    public override List<WebElement> FindElements(
        string path, 
        ElementSearchBy searchBy,
        int timeoutMilliseconds,
        Action checkPauseOrCancel,
        CancellationToken cancellationToken = default)
    {
        return FindElementsAsync(path, searchBy, timeoutMilliseconds, checkPauseOrCancel, cancellationToken).GetTaskResultSync();
    }

    /// <summary>
    /// The callback is invoked before anything else. A null callback therefore throws
    /// NullReferenceException, and the callback runs once per call even when the feature is off.
    /// </summary>
    private async Task<List<WebElement>> FindElementsAsync(string path, ElementSearchBy searchBy, int timeoutMilliseconds, Action checkPauseOrCancelAction, CancellationToken ct)
    {
        checkPauseOrCancelAction.Invoke();
        
        var elements = new List<WebElement>();
        // With the SKIP_FIRST_ELEMENTS_AFTER_NAVIGATE feature off, no search is sent and the
        // result is an empty list.
        if (!RpaFeatureManager.Default.IsEnabled(Features.SKIP_FIRST_ELEMENTS_AFTER_NAVIGATE))
        {
            return elements;
        }
        
        // The host exchange may take 15000 ms plus timeoutMilliseconds, while the in-page search
        // is fixed at 7500 ms. For example, 2000 gives a host wait of 17000 ms against a 7500 ms
        // search.
        var findElementsJs = new FindElementsFunction(webHostMessageService.GetInstanceId(), TabId,
            15000 + timeoutMilliseconds)
        {
            Path = path,
            SearchBy = $"{searchBy}",
            SearchTimeout = 7500
        };

        // The wait uses a token from CreateDefaultTimeoutTokenSource. The parsed document is
        // disposed when the method returns, after every id has been read out as a number.
        using var jsonResult = JsonDocument.Parse(await webHostMessageService.SendMessageAndWaitSourceAsync(findElementsJs.ToJsonString(), CreateDefaultTimeoutTokenSource().Token));
        var findElementsResJsonString = jsonResult.RootElement.GetProperty("message");
        // A message that is not an array is a single value. The text -1 means nothing was found
        // and gives an empty list; any other text is the host's error and is thrown as
        // CoreBrowserException.
        if (findElementsResJsonString.ValueKind != JsonValueKind.Array)
        {
            var jsonMessage = findElementsResJsonString.ToString();
            if (jsonMessage != "-1")
            {
                throw new CoreBrowserException(jsonMessage);
            }
            
            return elements;
        }

        // Each array entry is one frame's answer, shaped as { message: { frameId, response } }.
        // GetProperty throws KeyNotFoundException if either name is missing.
        foreach (var response in findElementsResJsonString.EnumerateArray())
        {
            var message = response.GetProperty("message");
            var frameId = message.GetProperty("frameId").GetInt64();
            var responseJson = message.GetProperty("response");

            // Only the property values of response are used, each one an element id; property
            // names are ignored, and a non-object response adds nothing for that frame. For
            // example, response {"0": 12, "1": 15} in frame 3 yields elements 12 and 15, both in
            // frame 3.
            if (responseJson.ValueKind == JsonValueKind.Object)
            {
                foreach (var element in responseJson.EnumerateObject())
                {
                    elements.Add(new ChromiumCoreElement(this, TabId, element.Value.GetInt64(), frameId));
                }
            }
        }
        
        return elements;
    }

    /// <summary>
    /// The host wait is the search timeout plus 1000 ms, e.g. 5000 gives 6000, so the host answer
    /// may arrive a second after the in-page search ends.
    /// </summary>
    private async Task<WebElement> FindElementAsync(string path, ElementSearchBy searchBy, int timeoutMilliseconds, CancellationToken ct)
    {
        var findElementsJs = new FindElementFunction(webHostMessageService.GetInstanceId(), TabId, timeoutMilliseconds + 1000)
        {
            Path = path,
            SearchBy = $"{searchBy}",
            SearchTimeout = timeoutMilliseconds
        };

        var findElementsResJson = await webHostMessageService.SendMessageAndWaitAsync(findElementsJs.ToJsonString(), ct);
        // A found element arrives as an object with elementId and frameId. Not-found arrives as
        // the bare integer -1 or as no message at all; both become elementId -1 below, and null is
        // returned.
        findElementsResJson["message"]["elementId"].TryGetInt64(out long elementId);
        findElementsResJson["message"]["frameId"].TryGetInt64(out long frameId);
        findElementsResJson["message"].TryGetInt32(out int messageValue);
        if (!findElementsResJson["message"].HasValue || messageValue == -1)
        {
            elementId = -1;
        }

        return elementId == -1 ? null : new ChromiumCoreElement(this, TabId, elementId, frameId);
    }

	/// <summary>The tab id a tab lookup answers with; a message that is not an integer is the host's error text, raised here.</summary>
	private static int TabIdOf(JsonObject jsonResult)
		=> jsonResult["message"].TryGetInt32(out int tabId)
			? tabId
			: throw new CoreBrowserException(jsonResult["message"].GetString() ?? ChromiumResources.ChromiumBrowser_Error_ServerIsNotAvailible);

	/// <summary>
	/// Builds the command line as "{DefaultSpinner}#{Base64 header} {launchArguments}" and starts
	/// EVVIVIO_CHROME_PATH if that variable is set, otherwise ProcessName.
	/// </summary>
	public override Process RunCoreBrowser(string launchArguments, string incognitoArg)
	{
		// The header is built before the incognito or new-window flag is appended, so startup_url
		// holds launchArguments exactly as passed in.
		var browserArgs = new
		{
			startup_url = launchArguments,
			webHostPort = webHostMessageService.GetInstanceId()
		};

		string browserArgsJson = JsonSerializer.Serialize(browserArgs);

		// Base64 encode the JSON string
		string browserArgsJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(browserArgsJson));

		// There are three cases. An incognitoArg not yet present is appended; arguments already
		// holding --incognito are kept as they are; otherwise --new-window is appended. A null
		// launchArguments concatenates as empty, so null with incognitoArg --incognito gives "
		// --incognito", and null without it gives " --new-window".
		if (incognitoArg is not null && (launchArguments is null || !launchArguments.Contains(incognitoArg)))
		{
			launchArguments += " " + incognitoArg;
		}
		else if (launchArguments is not null && launchArguments.Contains(IncognitoArg))
		{
			launchArguments ??= "";
		}
		else
		{
			launchArguments += " --new-window";
		}

		browserArgsJsonBase64 = $@"{webHostMessageService.DefaultSpinner}#{browserArgsJsonBase64} {launchArguments}";

		// Start a new process with the specified launch arguments
		return ProcessHelper.Start(
			Environment.GetEnvironmentVariable("EVVIVIO_CHROME_PATH") ?? ProcessName,
			browserArgsJsonBase64);
	}

    public override void CloseBrowser()
    {
        CloseCoreBrowser(ProcessName);
    }

    /// <summary>
    /// Asks every matching process in the current session to close its main window; where that
    /// can't be asked (Linux, where CloseMainWindow returns false) the process is ended instead.
    /// </summary>
    protected void CloseCoreBrowser(string processName)
    {
        // Only processes in the caller's session are matched, by name without extension and
        // ignoring case, so chrome.exe matches the process named chrome.
        var id = Process.GetCurrentProcess().SessionId;
        foreach (var p in Process.GetProcesses()
                     .Where(x => string.Equals(x.ProcessName,
                                     Path.GetFileNameWithoutExtension(processName),
                                     StringComparison.InvariantCultureIgnoreCase)
                                     && x.SessionId == id))
        {
            // On Windows, a process whose CloseMainWindow returns false, such as one with no main
            // window, is left running.
            if (!p.CloseMainWindow() && !OperatingSystem.IsWindows())
                p.Kill();
        }
    }
}
