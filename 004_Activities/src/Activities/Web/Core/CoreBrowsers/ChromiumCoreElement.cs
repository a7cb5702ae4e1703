/*
 * Represents one element in a Chromium tab, identified by a tab id, an element id and a frame id,
 * and carries out actions on it by sending JSON requests through the web host message service and
 * reading the replies. Each public method override blocks on a private async counterpart. That
 * counterpart builds a request, sends it under a cancellation token and inspects the reply's
 * "message" object. It throws CoreBrowserException when the host's response string is anything
 * other than "complete". Element lists from All and GetChildElements are new instances that share
 * this element's browser, tab and frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Activities.Web.Core.HostExchangeData;
using Evvivio.Common.Extensions;
using Evvivio.Common.JsonServices;
using EvvivioRpa.Helpers.Pipes.Services;
using Splat;
using Web.Core;

namespace Activities.Web.Core.CoreBrowsers
{
  public sealed class ChromiumCoreElement : WebElement
  {
    public string BrowserName => _browser.BrowserName;

    private readonly CoreBrowser _browser;
    private readonly int _tabId;
    private readonly long _elementId;
    private readonly long _frameId;

    /// <summary>
    /// Resolved from the Splat locator as each instance is created, before the constructor body
    /// runs, so a missing registration fails construction.
    /// </summary>
    private readonly IWebHostMessageService _webHostMessageService =
      Locator.Current.GetRequiredService<IWebHostMessageService>();

    /// <summary>
    /// Bounds the pre-typing load wait in SendKeysAsync. It serves both as the client-side
    /// cancellation and as the timeout sent inside the wait-load request.
    /// </summary>
    private static readonly TimeSpan _waitLoadTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// frameId defaults to 0, the same frame id SendKeysAsync uses for its load wait. A tabId of 0
    /// is resolved to the real active tab only by HighlightAsync.
    /// </summary>
    public ChromiumCoreElement(CoreBrowser browser, int tabId, long elementId, long frameId = 0)
    {
      _browser = browser;
      _tabId = tabId;
      _elementId = elementId;
      _frameId = frameId;
    }

    /// <summary>
    /// timeout_ms is sent as the click request's timeout and reused for the browser's load wait
    /// after the click; ct cancels both.
    /// </summary>
    public override void Click(int timeout_ms = 10000, CancellationToken ct = default)
    {
      ClickAsync(timeout_ms, ct).TaskRunSync();
    }

    public override void Highlight(int duration_ms)
    {
      HighlightAsync(duration_ms).TaskRunSync();
    }

    public override string GetText()
    {
      return GetTextAsync().GetTaskResultSync();
    }

    public override string GetProperty(string propertyName)
    {
      return GetPropertyAsync(propertyName).GetTaskResultSync();
    }

    public override void SendKeys(string text)
    {
      SendKeysAsync(text).TaskRunSync();
    }

    public override void SelectOption()
    {
      SelectOptionAsync().TaskRunSync();
    }

    public override List<WebElement> GetChildElements()
    {
      return GetChildElementsAsync().GetTaskResultSync();
    }

    public override List<WebElement> All()
    {
      return AllAsync().GetTaskResultSync();
    }

    /// <summary>
    /// timeout_ms only sets the client-side cancellation; the request itself still asks the host
    /// for 15000 ms.
    /// </summary>
    public override Rectangle GetAbsolutePosition(int timeout_ms)
    {
      return GetAbsolutePositionAsync(timeout_ms).GetTaskResultSync();
    }

    public override string MemberCall(string customFunction)
    {
      return MemberCallAsync(customFunction).GetTaskResultSync();
    }

    /// <summary>
    /// Returns an empty string when there is no reply, no message or no response. Otherwise it
    /// tries to read the response text as a JSON string literal. A literal such as 42 is not a
    /// string, so Deserialize throws and the catch returns the raw text instead. A JSON null
    /// deserializes to null and also becomes an empty string.
    /// </summary>
    private async Task<string> MemberCallAsync(string customFunction)
    {
      using var defaultCancel = CreateDefaultCancellationTokenSource();

      var request = new ElementCustomFunction(
          instanceId: _webHostMessageService.GetInstanceId(),
          tabId: _tabId,
          timeoutMs: 15000)
      {
        ElementId = _elementId,
        FrameId = _frameId,
        ElementFunction = customFunction
      };

      var reply = await _webHostMessageService.SendMessageAndWaitAsync(request.ToJsonString(), defaultCancel.Token);

      if (reply is null || reply["message"] == null)
      {
        return string.Empty;
      }

      var responseElement = reply["message"]?["response"];
      if (responseElement != null)
      {
        try
        {
          var deserialized = JsonSerializer.Deserialize<string>(responseElement.ToString());
          return deserialized ?? string.Empty;
        }
        catch
        {
          return responseElement.ToString();
        }
      }

      return string.Empty;
    }

    private async Task<Rectangle> GetAbsolutePositionAsync(int timeoutMilliseconds)
    {
      using var defaultCancel = new CancellationTokenSource(timeoutMilliseconds);

      var request = new ElementGetScreenPosition(
          instanceId: _webHostMessageService.GetInstanceId(),
          tabId: _tabId,
          timeoutMs: 15000)
      {
        ElementId = _elementId,
        FrameId = _frameId
      };

      var reply = await _webHostMessageService.SendMessageAndWaitAsync(request.ToJsonString(), defaultCancel.Token);

      // The host reports doubles; the casts truncate toward zero, so a left of 10.7 becomes 10.
      return new Rectangle(
        (int)reply["message"]["response"]["left"].GetDouble(),
        (int)reply["message"]["response"]["top"].GetDouble(),
        (int)reply["message"]["response"]["width"].GetDouble(),
        (int)reply["message"]["response"]["height"].GetDouble());
    }

    /// <summary>
    /// An array reply is read as a list of int64 element ids, and a string "-1" yields an empty
    /// list. A JSON null falls through to the CoreBrowserException, which carries the whole reply.
    /// A number or object makes GetString throw InvalidOperationException instead.
    /// </summary>
    private async Task<List<global::Web.Core.WebElement>> AllAsync()
    {
      var ret = new List<global::Web.Core.WebElement>();

      using var defaultCancel = CreateDefaultCancellationTokenSource();

      var request = new ElementAllFunction(
          instanceId: _webHostMessageService.GetInstanceId(),
          tabId: _tabId,
          timeoutMs: 15000)
      {
        ElementId = _elementId,
        FrameId = _frameId
      };

      // This call returns the raw reply text, which is parsed here. The document is disposed when
      // the method exits, which is fine because each id is copied out as a long.
      var responseJson = await _webHostMessageService.SendMessageAndWaitSourceAsync(request.ToJsonString(), defaultCancel.Token);
      using var doc = JsonDocument.Parse(responseJson);

      var message = doc.RootElement.GetProperty("message");
      var responseValue = message.GetProperty("response");

        if (responseValue.ValueKind == JsonValueKind.Array)
        {
            var responseIdsValue = message.GetProperty("response");
            foreach (JsonElement responseValueElement in responseIdsValue.EnumerateArray())
            {
                var elementId = responseValueElement.GetInt64();
                ret.Add(new ChromiumCoreElement(_browser, _tabId, elementId, _frameId));
            }
        }
        else if (responseValue.GetString() == "-1")
    {
      // No element found is not an error, return empty list
      return ret;
    }
    else
    {
      throw new CoreBrowserException($"Frame {_frameId}: {responseJson}");
    }

    return ret;
  }

  /// <summary>
  /// Sends the child-element request for this element, and every id in the reply becomes a sibling
  /// instance in the same frame and tab.
  /// </summary>
  private async Task<List<global::Web.Core.WebElement>> GetChildElementsAsync()
  {
    var ret = new List<global::Web.Core.WebElement>();

    using var defaultCancel = CreateDefaultCancellationTokenSource();

    // The array-or-"-1" parsing below matches AllAsync.
    var request = new ElementGetChildElementsFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId
    };

    var responseJson = await _webHostMessageService.SendMessageAndWaitSourceAsync(request.ToJsonString(), defaultCancel.Token);
    using var doc = JsonDocument.Parse(responseJson);

    var message = doc.RootElement.GetProperty("message");
    var responseValue = message.GetProperty("response");

        if (responseValue.ValueKind == JsonValueKind.Array)
    {
            var responseIdsValue = message.GetProperty("response");
            foreach (JsonElement responseValueElement in responseIdsValue.EnumerateArray())
            {
          var elementId = responseValueElement.GetInt64();
          ret.Add(new ChromiumCoreElement(_browser, _tabId, elementId, _frameId));
            }
        }
        else if (responseValue.GetString() == "-1")
    {
      // No element found is not an error, return empty list
      return ret;
    }
    else
    {
      throw new CoreBrowserException($"Frame {_frameId}: {responseJson}");
    }

    return ret;
  }

  private async Task SelectOptionAsync()
  {
    using var defaultCancel = CreateDefaultCancellationTokenSource();

    var selectOption = new ElementSelectOptionFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId
    };

    // The reply is indexed without null checks, so it must contain a "message" object.
    var reply = await _webHostMessageService.SendMessageAndWaitAsync(selectOption.ToJsonString(), defaultCancel.Token);

    // Only a reply that has a frameId and a string response other than "complete" counts as a
    // failure. A reply with no frameId or with a non-string response is treated as success.
    if (
      reply["message"]["frameId"].HasValue &&
      reply["message"]["response"].TryGetString(out var response) &&
      response != "complete")
    {
      throw new CoreBrowserException($"Frame {_frameId}: {response}");
    }
  }

  private async Task<string> GetPropertyAsync(string propertyName)
  {
    using var defaultCancel = CreateDefaultCancellationTokenSource();

    var request = new ElementGetPropertyFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId,
      PropertyName = propertyName
    };
    var reply = await _webHostMessageService.SendMessageAndWaitAsync(request.ToJsonString(), defaultCancel.Token);

    // Returns the property only when it arrives as a string under response.property alongside a
    // frameId. Numbers, booleans or a missing frameId all give null.
    if (
      reply["message"]["frameId"].HasValue &&
      reply["message"]["response"]["property"].TryGetString(out string property))
    {
      return property;
    }

    return null;
  }

  private async Task HighlightAsync(int duration_ms)
  {
    using var defaultCancel = CreateDefaultCancellationTokenSource();

    // Starts from the stored tab id so a non-zero tab is used unchanged.
    var localTabId = _tabId;

    // tabId 0 is the active tab, we need to find the current active tab ID.
    if (_tabId == 0)
    {
      var getActiveInfo = new GetActiveInfoFunction(
          instanceId: _webHostMessageService.GetInstanceId(),
          tabId: _tabId,
          timeoutMs: 15000);

      var activeInfoReply = await _webHostMessageService.SendMessageAndWaitAsync(getActiveInfo.ToJsonString(), defaultCancel.Token);

      // Reads "tabId" from the top level of the reply, not from under "message". If it is absent
      // or not an int, localTabId stays 0.
      if (activeInfoReply["tabId"].TryGetInt32(out var activeTabId))
      {
        localTabId = activeTabId;
      }
    }

    var elementHighlightFunction = new ElementHighlightFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: localTabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId,
      DurationMs = duration_ms
    };

    var reply = await _webHostMessageService.SendMessageAndWaitAsync(elementHighlightFunction.ToJsonString(), defaultCancel.Token);

    // Success can arrive in two shapes: "message" is itself the string "complete", or
    // message.response holds it next to a frameId.
    if (reply["message"].TryGetString(out var response) && response == "complete")
    {
      return;
    }

    // Any other shape, such as a missing frameId or a non-string response, ends without an
    // exception.
    if (
      reply["message"]["frameId"].HasValue &&
      reply["message"]["response"].TryGetString(out var response2) &&
      response2 != "complete")
    {
      throw new CoreBrowserException($"Frame {_frameId}: {response2}");
    }
  }

  private async Task<string> GetTextAsync()
  {
    var request = new ElementGetTextFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId
    };

    // No client-side cancellation is applied; only the 15000 ms timeout in the request bounds this
    // call.
    var reply = await _webHostMessageService.SendMessageAndWaitAsync(request.ToJsonString(), CancellationToken.None);

    // The success path needs both a frameId and a string at response.text.
    if (
      reply["message"]["frameId"].HasValue &&
      reply["message"]["response"]["text"].TryGetString(out var text2))
    {
      return text2;
    }

    // When "message" is a plain string it is taken to be the host's error text; any other shape
    // gives the generic error.
    if (reply["message"].TryGetString(out var response))
    {
      throw new CoreBrowserException($"Frame {_frameId}: {response}");
    }

    throw new CoreBrowserException($"Frame {_frameId}: Unknown error.");
  }

  private async Task SendKeysAsync(string text)
  {
    // Disposed at method end, after both requests, although only the load wait uses its token.
    using var waitCancellationToken = new CancellationTokenSource(_waitLoadTimeout);

    // Always waits on frame 0, whatever frame this element lives in, before typing.
    var waitLoadRequest = new WaitLoadFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeout_ms: (int)_waitLoadTimeout.TotalMilliseconds)
    {
      FrameId = 0
    };
    // The reply is discarded; the wait only has to finish before the keys are sent.
    var _ = await _webHostMessageService.SendMessageAndWaitAsync(waitLoadRequest.ToJsonString(), waitCancellationToken.Token);

    var sendKeysRequest = new ElementSendKeysFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: 15000)
    {
      ElementId = _elementId,
      FrameId = _frameId,
      Text = text
    };

    // Sending the keys is not cancellable from the client; it relies on the request's 15000 ms
    // timeout.
    var reply = await _webHostMessageService.SendMessageAndWaitAsync(sendKeysRequest.ToJsonString(), CancellationToken.None);

    // A non-string or missing response string is treated as success.
    if (reply["message"]["response"].TryGetString(out var response) && response != "complete")
    {
      throw new CoreBrowserException($"Frame {_frameId}: {response}");
    }
  }

  private async Task ClickAsync(int timeout_ms, CancellationToken ct)
  {
    var request = new ElementClickFunction(
        instanceId: _webHostMessageService.GetInstanceId(),
        tabId: _tabId,
        timeoutMs: timeout_ms)
    {
      ElementId = _elementId,
      FrameId = _frameId
    };
    var reply = await _webHostMessageService.SendMessageAndWaitAsync(request.ToJsonString(), ct);

    // The load wait runs only after a "complete" string response. A reply without a string
    // response skips both the exception and the wait.
    if (reply["message"]["response"].TryGetString(out string response))
    {
      if (response != "complete")
      {
        throw new CoreBrowserException($"Frame {_frameId}: {response}");
      }

      _browser.WaitLoad(ct, timeout_ms);
    }
  }

  /// <summary>
  /// Each call returns a new 15-second source, matching the timeoutMs most requests carry. Callers
  /// dispose it with using.
  /// </summary>
  private CancellationTokenSource CreateDefaultCancellationTokenSource()
  {
    return new CancellationTokenSource(15000);
  }
}
}
