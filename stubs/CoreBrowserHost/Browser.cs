// Stands in for a browser with the suite's extension, which can't be had here: its tabs, their
// history and frames, and the ids the extension gives to the elements it finds. Pages are read
// from file:// and http(s):// addresses and parsed with HtmlAgilityPack; no JavaScript runs.
using HtmlAgilityPack;

namespace CoreBrowserHost;

/// <summary>A page in a tab or in an iframe; the main frame of a tab has id 0.</summary>
sealed class Frame(long id)
{
    public long Id { get; } = id;
    public string Url { get; set; } = "about:blank";
    public HtmlDocument Document { get; set; } = new();
    public List<Frame> Children { get; } = [];
    public HtmlNode? Owner { get; set; } // the <iframe> element in the parent frame
    public Frame? Parent { get; set; }
}

sealed class Tab(int id)
{
    public int Id { get; } = id;
    public Frame Main { get; } = new(0);
    public List<string> History { get; } = [];
    public int Position { get; set; } = -1;

    /// <summary>The page's &lt;title&gt;, else its address, as a browser shows it.</summary>
    public string Title
    {
        get
        {
            var title = Main.Document.DocumentNode.SelectSingleNode("//title");
            var text = title is null ? "" : HtmlEntity.DeEntitize(title.InnerText).Trim();
            return text.Length > 0 ? text : Main.Url;
        }
    }

    /// <summary>The main frame and every frame inside it, parents first.</summary>
    public IEnumerable<Frame> Frames => Walk(Main);

    private static IEnumerable<Frame> Walk(Frame frame) => new[] { frame }.Concat(frame.Children.SelectMany(Walk));
}

sealed class Browser
{
    private readonly HttpClient _http = new();
    private readonly Dictionary<long, (Frame Frame, HtmlNode Node)> _elements = [];
    private readonly Dictionary<HtmlNode, long> _ids = new(ReferenceEqualityComparer.Instance);
    private int _lastTabId;
    private long _lastFrameId;
    private long _lastElementId;

    public List<Tab> Tabs { get; } = [];
    public Tab? Active { get; set; }

    public Tab OpenTab(string url)
    {
        var tab = new Tab(++_lastTabId);
        Tabs.Add(tab);
        Active = tab;
        Navigate(tab, url);
        return tab;
    }

    /// <summary>Loads <paramref name="url"/> into the tab and makes it the latest page of its history.</summary>
    public void Navigate(Tab tab, string url)
    {
        Load(tab.Main, url, 0);
        tab.History.RemoveRange(tab.Position + 1, tab.History.Count - tab.Position - 1);
        tab.History.Add(tab.Main.Url);
        tab.Position = tab.History.Count - 1;
    }

    /// <summary>Reads the page into the frame, and each &lt;iframe src&gt; of it into a frame of its own.</summary>
    public void Load(Frame frame, string url, int depth)
    {
        var address = new Uri(url);
        var html = address.Scheme switch
        {
            "about" => "<html><head></head><body></body></html>",
            "file" => File.ReadAllText(address.LocalPath),
            "http" or "https" => _http.GetStringAsync(address).GetAwaiter().GetResult(),
            _ => throw new InvalidOperationException($"Can't open {url}.")
        };

        var document = new HtmlDocument();
        document.LoadHtml(html);
        frame.Url = address.AbsoluteUri;
        frame.Document = document;
        frame.Children.Clear();
        if (depth > 4)
        {
            return;
        }

        foreach (var iframe in document.DocumentNode.Descendants("iframe").Where(n => n.GetAttributeValue("src", "") != ""))
        {
            var child = new Frame(++_lastFrameId) { Owner = iframe, Parent = frame };
            frame.Children.Add(child);
            try
            {
                Load(child, new Uri(address, iframe.GetAttributeValue("src", "")).AbsoluteUri, depth + 1);
            }
            catch (Exception ex) when (ex is IOException or HttpRequestException or UriFormatException)
            {
                // An iframe that can't be read stays empty, as in a browser.
            }
        }
    }

    /// <summary>The tab with that id; 0 is the active tab.</summary>
    public Tab TabOf(int tabId)
        => (tabId == 0 ? Active : Tabs.FirstOrDefault(t => t.Id == tabId))
           ?? throw new InvalidOperationException($"There is no tab {tabId}.");

    public long IdOf(Frame frame, HtmlNode node)
    {
        if (!_ids.TryGetValue(node, out var id))
        {
            id = ++_lastElementId;
            _ids[node] = id;
            _elements[id] = (frame, node);
        }

        return id;
    }

    /// <summary>An element found before, while it is still on a page that is open.</summary>
    public (Frame Frame, HtmlNode Node) Element(long elementId)
    {
        if (_elements.TryGetValue(elementId, out var found) &&
            found.Node.OwnerDocument == found.Frame.Document &&
            Tabs.Any(t => t.Frames.Contains(found.Frame)))
        {
            return found;
        }

        throw new InvalidOperationException($"The element {elementId} is not on the page any more.");
    }

    public static IEnumerable<HtmlNode> Find(Frame frame, string path, string searchBy)
    {
        var elements = frame.Document.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element);
        return searchBy switch
        {
            "XPath" => frame.Document.DocumentNode.SelectNodes(path)?.Where(n => n.NodeType == HtmlNodeType.Element) ?? [],
            "Id" => elements.Where(n => n.Id == path),
            "Name" => elements.Where(n => n.GetAttributeValue("name", null) == path),
            "Class" => elements.Where(n => path.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .All(c => n.GetClasses().Contains(c))),
            _ => throw new InvalidOperationException($"Can't search by {searchBy}.")
        };
    }

    /// <summary>
    /// A stable box made up from the document: one 20-pixel row per element in document order,
    /// indented by depth, inside the box of the frame's &lt;iframe&gt;.
    /// </summary>
    public static (int Left, int Top, int Width, int Height) Box(Frame frame, HtmlNode node)
    {
        var (left, top) = (0, 0);
        if (frame.Owner is not null && frame.Parent is not null)
        {
            (left, top, _, _) = Box(frame.Parent, frame.Owner);
        }

        var order = frame.Document.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).TakeWhile(n => n != node).Count();
        var depth = node.Ancestors().Count();
        return (left + 8 + 16 * depth, top + 8 + 24 * order, Math.Max(40, 800 - 32 * depth), 20);
    }

    public static string Text(HtmlNode node)
        => string.Join(" ", HtmlEntity.DeEntitize(node.InnerText).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>What the page's script would read as the property: value, text, HTML, or an attribute.</summary>
    public static string? Property(HtmlNode node, string name) => name switch
    {
        "value" => node.Name switch
        {
            "textarea" => HtmlEntity.DeEntitize(node.InnerText),
            "select" => (node.Descendants("option").FirstOrDefault(o => o.Attributes.Contains("selected"))
                         ?? node.Descendants("option").FirstOrDefault()) is { } option ? Property(option, "value") : "",
            "option" => node.GetAttributeValue("value", null) ?? Text(node),
            _ => node.GetAttributeValue("value", node.Name == "input" ? "" : null)
        },
        "innerText" or "textContent" => Text(node),
        "innerHTML" => node.InnerHtml,
        "outerHTML" => node.OuterHtml,
        "tagName" => node.Name.ToUpperInvariant(),
        "className" => node.GetAttributeValue("class", ""),
        "checked" or "selected" or "disabled" => node.Attributes.Contains(name) ? "true" : "false",
        _ => node.GetAttributeValue(name, null)
    };
}
