// Stands in for a browser (Chromium, Firefox or Yandex Browser) with the suite's extension, which
// can't be had here: it answers the CoreBrowser's requests (folder 004) over real local pages.
//
// Starting it: the launch code starts it exactly as it starts the browser. It runs the program
// named by EVVIVIO_CHROME_PATH, EVVIVIO_FIREFOX_PATH or EVVIVIO_YANDEX_PATH (default chromium,
// firefox, yandex-browser-stable) with the browser's arguments. Point the variable at a symbolic
// link to the built CoreBrowserHost program named like the browser (chromium, firefox,
// yandex-browser-stable): the process then has the browser's name, which CloseBrowser and the
// pickers look for. The tests do so. Pointing it at the program itself works too, but then
// nothing finds it by the browser's name.
//
// What it does: among its arguments it finds "{spinner}#{base64 JSON}", in any of the three
// payloads (Chrome {startup_url, webHostPort}, Firefox {LaunchArguments, ActiveWindow}, Yandex
// {launchArguments, instanceId}), opens the spinner page in its first tab and connects to
// ws://127.0.0.1:{port}/. Each request {"requestId":n,"request":{...}} gets the reply
// {"requestId":n,"reply":{message, tabId, version}} in the shapes the CoreBrowser reads. Pages are
// read from file:// and http:// addresses with HtmlAgilityPack, each <iframe src> as a frame of
// its own. It ends when the connection closes or its last tab is closed.
//
// What it can't do: it runs no JavaScript. executeJsCode and element_custom_function answer with
// an error; a click on a link opens the link's page, and a click on anything else (a button)
// changes nothing. Sending keys adds them to an input's value attribute (a textarea's text).
//
// The user's clicks: while the event catcher is on, each line "click <xpath>" added to the file
// named by COREBROWSERHOST_EVENTS is one click of the user on the first element of the active tab
// that the XPath finds, and each line "type<TAB><xpath><TAB><text>" the user's typing of the text
// into it; checkForEvent reports them (nothing on the page changes).
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using HtmlAgilityPack;

namespace CoreBrowserHost;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        if (FindLaunchPayload(args) is not { } payload)
        {
            Console.Error.WriteLine("No \"{spinner}#{base64 payload}\" argument: this browser was not started by the robot.");
            return 2;
        }

        var (spinner, port) = payload;

        var browser = new Browser();
        browser.OpenTab(spinner);
        var extension = new Extension(browser);

        using var socket = await ConnectAsync(port);
        var buffer = new byte[64 * 1024];
        try
        {
            while (browser.Tabs.Count > 0 && await ReceiveAsync(socket, buffer) is { } text)
            {
                using var envelope = JsonDocument.Parse(text);
                var reply = new JsonObject
                {
                    ["requestId"] = envelope.RootElement.GetProperty("requestId").GetInt64(),
                    ["reply"] = extension.Answer(envelope.RootElement.GetProperty("request"))
                };
                await socket.SendAsync(Encoding.UTF8.GetBytes(reply.ToJsonString()), WebSocketMessageType.Text, true, default);
            }

            if (socket.State == WebSocketState.Open)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "The last tab was closed.", default);
            }
        }
        catch (WebSocketException)
        {
            // The robot went away.
        }

        return 0;
    }

    /// <summary>The spinner page and the robot's port, from the argument the launch code adds.</summary>
    static (string Spinner, int Port)? FindLaunchPayload(string[] args)
    {
        foreach (var arg in args)
        {
            var hash = arg.IndexOf('#');
            if (hash <= 0 || !arg.StartsWith("http", StringComparison.Ordinal))
            {
                continue;
            }

            using var payload = JsonDocument.Parse(Convert.FromBase64String(arg[(hash + 1)..]));
            foreach (var name in new[] { "webHostPort", "ActiveWindow", "instanceId" })
            {
                if (payload.RootElement.TryGetProperty(name, out var value))
                {
                    return (arg[..hash], value.ValueKind == JsonValueKind.Number ? value.GetInt32() : int.Parse(value.GetString()!));
                }
            }
        }

        return null;
    }

    static async Task<ClientWebSocket> ConnectAsync(int port)
    {
        for (var attempt = 1; ; attempt++)
        {
            var socket = new ClientWebSocket();
            try
            {
                await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), default);
                return socket;
            }
            catch (WebSocketException) when (attempt < 50)
            {
                socket.Dispose();
                await Task.Delay(200);
            }
        }
    }

    static async Task<string?> ReceiveAsync(ClientWebSocket socket, byte[] buffer)
    {
        using var message = new MemoryStream();
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, default);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return null;
            }

            message.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}

/// <summary>What the suite's extension does for each request, over the stand-in's pages.</summary>
sealed class Extension(Browser browser)
{
    const string Version = "1.0.0-standin";
    const string NoScript = "This browser runs no JavaScript.";

    bool _catching;
    int _eventsTaken;

    public JsonObject Answer(JsonElement request)
    {
        var function = request.GetProperty("function").GetString();
        var tabId = request.TryGetProperty("tabId", out var id) ? id.GetInt32() : 0;
        JsonNode? message;
        try
        {
            message = Run(function, request, tabId);
        }
        catch (Exception ex)
        {
            // Those whose callers read only message.response get the error there.
            message = function is "element_click" or "element_sendKeys" or "element_selectOption" or "element_highlight"
                ? new JsonObject { ["frameId"] = Long(request, "frameId"), ["response"] = ex.Message }
                : ex.Message;
        }

        return new JsonObject
        {
            ["message"] = message,
            ["tabId"] = browser.Tabs.FirstOrDefault(t => t.Id == tabId)?.Id ?? browser.Active?.Id ?? 0,
            ["version"] = Version
        };
    }

    JsonNode? Run(string? function, JsonElement request, int tabId)
    {
        Tab Tab() => browser.TabOf(tabId);
        (Frame Frame, HtmlNode Node) Element() => browser.Element(Long(request, "elementId"));
        JsonObject Complete() => new() { ["response"] = "complete" };
        JsonObject InFrame(Frame frame, JsonNode? response) => new() { ["frameId"] = frame.Id, ["response"] = response };

        switch (function)
        {
            case "getActiveInfo":
                return new JsonObject { ["tabId"] = Tab().Id };
            case "waitLoad" or "checkUrl":
                return Complete();
            case "waitAllFrames":
                return new JsonArray(Tab().Frames.Select(_ => (JsonNode)new JsonObject { ["message"] = Complete() }).ToArray());
            case "tab_createTab":
                return new JsonObject { ["response"] = "complete", ["tabId"] = browser.OpenTab("about:blank").Id };
            case "tab_getActiveTabs":
                return JsonSerializer.Serialize(browser.Tabs.Select(t => new { id = t.Id, title = t.Title, url = t.Main.Url, active = t == browser.Active }));
            case "getTabIdByTabHeader":
            {
                var header = Str(request, "tabHeader");
                return Activate(browser.Tabs.FirstOrDefault(t => t.Title == header)
                                ?? browser.Tabs.FirstOrDefault(t => t.Title.Contains(header, StringComparison.OrdinalIgnoreCase)));
            }
            case "getTabIdByTabUrl":
            {
                var url = Str(request, "tabUrl");
                var exact = request.TryGetProperty("exactMatch", out var e) && e.GetBoolean();
                return Activate(browser.Tabs.FirstOrDefault(t => exact
                    ? string.Equals(t.Main.Url.TrimEnd('/'), url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)
                    : t.Main.Url.Contains(url, StringComparison.OrdinalIgnoreCase)));
            }
            case "navigate":
                browser.Navigate(Tab(), Unescape(Str(request, "url")));
                return "complete";
            case "refreshPage":
                browser.Load(Tab().Main, Tab().Main.Url, 0);
                return "complete";
            case "goBack" or "goForward":
            {
                var tab = Tab();
                var position = tab.Position + (function == "goBack" ? -1 : 1);
                if (position >= 0 && position < tab.History.Count)
                {
                    tab.Position = position;
                    browser.Load(tab.Main, tab.History[position], 0);
                }

                return Complete();
            }
            case "close":
            {
                var tab = Tab();
                browser.Tabs.Remove(tab);
                if (browser.Active == tab)
                {
                    browser.Active = browser.Tabs.LastOrDefault();
                }

                return "complete";
            }
            case "getUrl":
                return new JsonObject { ["url"] = Tab().Main.Url };
            case "getHtml":
            {
                var frameId = Long(request, "frameId");
                var frame = Tab().Frames.FirstOrDefault(f => f.Id == frameId) ?? throw new InvalidOperationException($"There is no frame {frameId}.");
                return new JsonObject { ["html"] = frame.Document.DocumentNode.OuterHtml };
            }
            case "getFramesHtml":
            {
                var frames = Tab().Frames.ToList();
                return new JsonObject
                {
                    ["frameId"] = new JsonObject(frames.Select(f => KeyValuePair.Create(f.Id.ToString(), (JsonNode?)f.Url))),
                    ["totalFramesCount"] = frames.Count,
                    ["frames"] = new JsonArray(frames.Select(f => (JsonNode)f.Document.DocumentNode.OuterHtml).ToArray())
                };
            }
            case "executeJsCode":
                return new JsonObject { ["frameId"] = 0, ["response"] = new JsonObject { ["haveError"] = true, ["text"] = NoScript } };
            case "findElement":
            {
                foreach (var frame in Tab().Frames)
                {
                    if (Browser.Find(frame, Str(request, "path"), Str(request, "searchBy")).FirstOrDefault() is { } node)
                    {
                        return new JsonObject { ["elementId"] = browser.IdOf(frame, node), ["frameId"] = frame.Id };
                    }
                }

                return -1;
            }
            case "findElements":
            {
                var found = new JsonArray();
                foreach (var frame in Tab().Frames)
                {
                    var ids = Browser.Find(frame, Str(request, "path"), Str(request, "searchBy")).Select((node, i) => KeyValuePair.Create(i.ToString(), (JsonNode?)browser.IdOf(frame, node))).ToList();
                    if (ids.Count > 0)
                    {
                        found.Add(new JsonObject { ["message"] = InFrame(frame, new JsonObject(ids)) });
                    }
                }

                return found.Count > 0 ? found : "-1";
            }
            case "element_click":
            {
                var (frame, node) = Element();
                var href = node.AncestorsAndSelf("a").FirstOrDefault()?.GetAttributeValue("href", "") ?? "";
                if (href.Length > 0 && !href.StartsWith('#') && !href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                {
                    var target = new Uri(new Uri(frame.Url), HtmlEntity.DeEntitize(href)).AbsoluteUri;
                    if (frame.Parent is null)
                    {
                        browser.Navigate(browser.Tabs.First(t => t.Main == frame), target);
                    }
                    else
                    {
                        browser.Load(frame, target, 1);
                    }
                }

                return InFrame(frame, "complete");
            }
            case "element_sendKeys":
            {
                var (frame, node) = Element();
                var text = Str(request, "text");
                if (node.Name == "textarea")
                {
                    node.InnerHtml = HtmlDocument.HtmlEncode(HtmlEntity.DeEntitize(node.InnerText) + text);
                }
                else if (node.Name == "input")
                {
                    node.SetAttributeValue("value", node.GetAttributeValue("value", "") + text);
                }
                else
                {
                    throw new InvalidOperationException($"A <{node.Name}> takes no keys.");
                }

                return InFrame(frame, "complete");
            }
            case "element_selectOption":
            {
                var (frame, node) = Element();
                var list = node.Name == "option" ? node.Ancestors("select").FirstOrDefault() : null;
                if (list is null)
                {
                    throw new InvalidOperationException("The element is not an option of a list.");
                }

                foreach (var option in list.Descendants("option"))
                {
                    option.Attributes.Remove("selected");
                }

                node.SetAttributeValue("selected", "selected");
                return InFrame(frame, "complete");
            }
            case "element_getChildElements" or "element_all":
            {
                var (frame, node) = Element();
                var elements = (function == "element_all" ? node.DescendantsAndSelf() : node.ChildNodes)
                    .Where(n => n.NodeType == HtmlNodeType.Element)
                    .Select(n => (JsonNode)browser.IdOf(frame, n)).ToArray();
                return InFrame(frame, elements.Length > 0 ? new JsonArray(elements) : "-1");
            }
            case "element_getText":
            {
                var (frame, node) = Element();
                return InFrame(frame, new JsonObject { ["text"] = Browser.Text(node) });
            }
            case "element_getProperty":
            {
                var (frame, node) = Element();
                return InFrame(frame, new JsonObject { ["property"] = Browser.Property(node, Str(request, "propertyName")) });
            }
            case "get_screen_position":
            {
                var (frame, node) = Element();
                var (left, top, width, height) = Browser.Box(frame, node);
                return InFrame(frame, new JsonObject { ["left"] = left, ["top"] = top, ["width"] = width, ["height"] = height });
            }
            case "element_highlight":
                return InFrame(Element().Frame, "complete");
            case "element_custom_function":
                return InFrame(Element().Frame, new JsonObject { ["haveError"] = true, ["text"] = NoScript });
            case "startEventCatcher" or "stopEventCatcher":
                _catching = function == "startEventCatcher";
                return Complete();
            case "checkForEvent":
                return (_catching ? NextClick() : null) ?? new JsonObject();
            default:
                throw new InvalidOperationException($"Unknown function {function}.");
        }
    }

    JsonNode Activate(Tab? tab)
    {
        if (tab is null)
        {
            return -1;
        }

        browser.Active = tab;
        return tab.Id;
    }

    /// <summary>The next "click" or "type" line of the events file, as the extension reports a click or typing.</summary>
    JsonObject? NextClick()
    {
        var path = Environment.GetEnvironmentVariable("COREBROWSERHOST_EVENTS");
        if (path is null || !File.Exists(path) || browser.Active is null)
        {
            return null;
        }

        var lines = File.ReadAllLines(path).Where(line => line.Trim().Length > 0).ToArray();
        while (_eventsTaken < lines.Length)
        {
            var line = lines[_eventsTaken++].Trim();
            var typing = line.Split('\t');
            var (eventType, xpath, keys) = line.StartsWith("click ", StringComparison.Ordinal) ? ("Click", line[6..].Trim(), "")
                : typing is ["type", _, _] ? ("Keyup", typing[1], typing[2])
                : ("", "", "");
            if (eventType.Length == 0)
            {
                continue;
            }

            foreach (var frame in browser.Active.Frames)
            {
                if (Browser.Find(frame, xpath, "XPath").FirstOrDefault() is { } node)
                {
                    var domId = node.GetAttributeValue("id", "");
                    return new JsonObject
                    {
                        ["eventType"] = eventType,
                        ["url"] = frame.Url,
                        ["elementId"] = domId,
                        ["elementClass"] = node.GetAttributeValue("class", ""),
                        ["elementName"] = node.GetAttributeValue("name", ""),
                        ["fullHtml"] = node.OuterHtml,
                        ["xPathToElement"] = domId.Length > 0 ? $"//*[@id=\"{domId}\"]" : node.XPath,
                        ["absoluteXPathToElement"] = node.XPath,
                        ["keys"] = keys
                    };
                }
            }
        }

        return null;
    }

    static string Str(JsonElement request, string name)
        => request.TryGetProperty(name, out var value) ? value.GetString() ?? "" : "";

    static long Long(JsonElement request, string name)
        => request.TryGetProperty(name, out var value) && value.TryGetInt64(out var number) ? number : 0;

    /// <summary>The CoreBrowser escapes backslashes and quotes in an address, for a script; this undoes it.</summary>
    static string Unescape(string url)
    {
        var plain = new StringBuilder();
        for (var i = 0; i < url.Length; i++)
        {
            plain.Append(url[i] == '\\' && i + 1 < url.Length ? url[++i] : url[i]);
        }

        return plain.ToString();
    }
}
