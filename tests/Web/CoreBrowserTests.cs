/*
 * Sets up one shared fixture for the browser tests. It registers a socket message service in
 * Splat's locator, points the browser-path environment settings at symbolic links to the
 * CoreBrowserHost program, and writes local HTML pages into a temporary folder. The tests then
 * launch or attach to browsers through CoreBrowserBuilder and check navigation, element lookup,
 * tabs, screen positions and element picking. Each test first ends every running host process,
 * either through LaunchAsync or by calling EndBrowsers directly, and waits for the service to
 * report no connection. Dispose ends the processes, disposes the service, clears the settings and
 * deletes the folder.
 */
using System.Diagnostics;
using Activities.Web.Core;
using Activities.Web.Core.CoreBrowsers;
using BR.Enums;
using EvvivioRpa.Helpers.Pipes.Services;
using Splat;
using Web.Core;
using Web.Core.Browsers.Chromium;
using Web.Core.VisualProvider;

namespace Tests.Web;

/// <summary>
/// The robot's socket service, registered in Splat before any CoreBrowser type is used; the
/// browser stand-in (stubs/CoreBrowserHost) behind links named like the browsers, which the
/// browser-path settings point at; and a few local pages.
/// </summary>
public sealed class CoreBrowserFixture : IDisposable
{
    /// <summary>
    /// The first three settings pair in order with the three link names zipped in the constructor.
    /// Zip stops at the shorter sequence, so the fourth setting gets no link and is set to the
    /// events file instead; Dispose clears all four.
    /// </summary>
    private static readonly string[] Settings = ["EVVIVIO_CHROME_PATH", "EVVIVIO_FIREFOX_PATH", "EVVIVIO_YANDEX_PATH", "COREBROWSERHOST_EVENTS"];
    /// <summary>
    /// A fresh temporary folder for each fixture instance holds the links, the pages and the events
    /// file, and Dispose deletes it recursively.
    /// </summary>
    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("corebrowser-tests-");
    /// <summary>
    /// The host program must sit next to the test assembly, and HostProcesses compares each
    /// process's executable against this exact path.
    /// </summary>
    private readonly string _host = Path.Combine(AppContext.BaseDirectory, "CoreBrowserHost");

    public CoreBrowserFixture()
    {
        // The service is registered as a constant before any browser is built, so every browser
        // resolved through the locator shares this one instance, whose IsConnected state
        // EndBrowsers polls.
        Service = new WebHostMessageSocketService();
        Locator.CurrentMutable.RegisterConstant<IWebHostMessageService>(Service);

        var links = _folder.CreateSubdirectory("bin").FullName;
        // This makes three links with different names that all point at the same host program, and
        // each setting gets the full path of its own link.
        foreach (var (setting, name) in Settings.Zip(["chromium", "firefox", "yandex-browser-stable"]))
        {
            File.CreateSymbolicLink(Path.Combine(links, name), _host);
            Environment.SetEnvironmentVariable(setting, Path.Combine(links, name));
        }

        // EndBrowsers deletes this file, so click lines written by one test cannot reach the next
        // test's browser; File.Delete does nothing when the file is absent.
        EventsFile = Path.Combine(_folder.FullName, "events.txt");
        Environment.SetEnvironmentVariable("COREBROWSERHOST_EVENTS", EventsFile);

        // Page one holds every element the tests look up: the heading, an empty input, a button, a
        // select with three options where "r" is first and so selected, a list of three items, a
        // link to page two and an iframe that loads frame.html.
        File.WriteAllText(Path.Combine(_folder.FullName, "page1.html"), """
            <html><head><title>Page One</title></head><body>
            <h1>Hello, robot</h1>
            <input id="name" name="username" class="field wide" type="text">
            <button id="go">Go</button>
            <select id="colors"><option value="r">Red</option><option value="g">Green</option><option value="b">Blue</option></select>
            <ul id="list"><li>One</li><li>Two</li><li>Three</li></ul>
            <a id="next" href="page2.html">Next page</a>
            <iframe src="frame.html"></iframe>
            </body></html>
            """);
        File.WriteAllText(Path.Combine(_folder.FullName, "page2.html"), "<title>Page Two</title><p>Second page</p>");
        File.WriteAllText(Path.Combine(_folder.FullName, "frame.html"), "<title>Frame</title><p id='framed'>Inside the frame</p>");
    }

    public WebHostMessageSocketService Service { get; }

    /// <summary>Where a test writes the user's clicks for the stand-in ("click &lt;xpath&gt;" lines).</summary>
    public string EventsFile { get; }

    /// <summary>
    /// For example, "page1.html" becomes a file URI under the temporary folder. Tests compare
    /// browser.URL against this same string, so expected URLs must be built here.
    /// </summary>
    public string Page(string name) => new Uri(Path.Combine(_folder.FullName, name)).AbsoluteUri;

    /// <summary>Starts Chrome on page1 the way LaunchChrome does, with no other browser running.</summary>
    public async Task<ChromeCoreBrowser> LaunchAsync()
    {
        // Ending other browsers first means the attach and tab tests see only the browser launched
        // here.
        EndBrowsers();
        return (ChromeCoreBrowser)await CoreBrowserBuilder.Instance.UseChrome()
            .SetLaunchArguments("--no-sandbox")
            .SetCancellationToken(CancellationToken.None)
            .SetUrl(Page("page1.html")).SetTimeout(20_000)
            .BuildAsync();
    }

    /// <summary>The stand-in browsers running now: the processes of the CoreBrowserHost program, whatever their name.</summary>
    public List<Process> HostProcesses() => Process.GetProcesses().Where(p =>
    {
        try
        {
            // On Linux the kernel resolves the symbolic links in /proc/<id>/exe, so a process
            // started through any of the three links reports _host here, whatever its name.
            return new FileInfo($"/proc/{p.Id}/exe").LinkTarget == _host;
        }
        catch (IOException)
        {
            // A process whose executable link cannot be read counts as not a host process.
            return false;
        }
    }).ToList();

    /// <summary>Ends every stand-in browser and waits until the service has seen them go.</summary>
    public void EndBrowsers()
    {
        foreach (var process in HostProcesses())
        {
            // Each process is killed and waited on for up to 5 000 ms, and the result of
            // WaitForExit is not checked.
            process.Kill();
            process.WaitForExit(5_000);
        }

        File.Delete(EventsFile);
        // This waits up to 5 000 ms for the service to drop its connection and fails the test
        // otherwise, so the next launch starts with no connection open.
        Assert.True(SpinWait.SpinUntil(() => !Service.IsConnected, 5_000));
    }

    public void Dispose()
    {
        // Browsers must end before the service is disposed, because EndBrowsers polls
        // Service.IsConnected.
        EndBrowsers();
        Service.Dispose();
        foreach (var setting in Settings)
        {
            Environment.SetEnvironmentVariable(setting, null);
        }

        _folder.Delete(recursive: true);
    }
}

/// <summary>
/// xUnit creates one CoreBrowserFixture for every class in the "CoreBrowser" collection and passes
/// it to their constructors.
/// </summary>
[CollectionDefinition("CoreBrowser")]
public class CoreBrowserCollection : ICollectionFixture<CoreBrowserFixture>
{
}

/// <summary>The CoreBrowser (folder 004) as the launch steps use it, against the stand-in browser.</summary>
[Collection("CoreBrowser")]
public class CoreBrowserTests(CoreBrowserFixture fixture)
{
    private static readonly TimeSpan AttachTimeout = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Launch_AttachByTitleAndUrl_Navigate()
    {
        var browser = await fixture.LaunchAsync();
        Assert.Equal(fixture.Page("page1.html"), browser.URL);

        // Attaching by title and by URL must both return the launched tab. An unknown URL raises
        // AttachToTabUrlException, while an unknown title raises CoreBrowserException.
        Assert.Equal(browser.TabId, (await ChromeCoreBrowser.AttachByTabHeaderAsync<ChromeCoreBrowser>("Page One", AttachTimeout)).TabId);
        Assert.Equal(browser.TabId, (await ChromeCoreBrowser.AttachByTabUrlAsync<ChromeCoreBrowser>(fixture.Page("page1.html"), true, AttachTimeout)).TabId);
        await Assert.ThrowsAsync<AttachToTabUrlException>(() => ChromeCoreBrowser.AttachByTabUrlAsync<ChromeCoreBrowser>("nowhere.html", false, AttachTimeout));
        await Assert.ThrowsAsync<CoreBrowserException>(() => ChromeCoreBrowser.AttachByTabHeaderAsync<ChromeCoreBrowser>("No such title", AttachTimeout));
        // The builder attaches to the tab that a header, or part of a URL, names, in place of a launch.
        Assert.Equal(browser.TabId, ((ChromeCoreBrowser)await CoreBrowserBuilder.Instance.UseChrome().SetTabHeader("Page One").BuildAsync()).TabId);
        Assert.Equal(browser.TabId, ((ChromeCoreBrowser)await CoreBrowserBuilder.Instance.UseChrome().SetTabUrl("page1.html").BuildAsync()).TabId);

        // After GoBack to page one, GoForward returns to page two, so the refreshed HTML holds
        // page two's text.
        browser.Navigate(fixture.Page("page2.html"), 10_000);
        Assert.Equal(fixture.Page("page2.html"), browser.URL);
        browser.GoBack(10_000);
        Assert.Equal(fixture.Page("page1.html"), browser.URL);
        browser.GoForward(10_000);
        browser.RefreshPage(10_000);
        Assert.Contains("Second page", browser.GetHTML());
    }

    [Fact]
    public async Task FindElements_ReadTextAndProperties()
    {
        var browser = await fixture.LaunchAsync();
        Assert.Equal("Hello, robot", Find(browser, "//h1").GetText());
        Assert.Equal("", Find(browser, "name", ElementSearchBy.Id).GetProperty("value"));
        Assert.Equal("field wide", Find(browser, "username", ElementSearchBy.Name).GetProperty("class"));
        // The class search "field" matches the one input whose class list is "field wide".
        Assert.Single(browser.FindElements("field", ElementSearchBy.Class, 1_000, () => { }));
        Assert.Equal(3, browser.FindElements("//li", ElementSearchBy.XPath, 1_000, () => { }).Count);
        // A missing element gives null after the 1 000 ms wait rather than an exception.
        Assert.Null(browser.FindElement("//table", ElementSearchBy.XPath, 1_000, () => { }));
        Assert.Throws<CoreBrowserException>(() => browser.ExecuteJSCode("return 1;", 5_000));
    }

    [Fact]
    public async Task ClickLinkNavigates_SendKeys_SelectOption()
    {
        var browser = await fixture.LaunchAsync();
        var name = Find(browser, "name", ElementSearchBy.Id);
        name.SendKeys("Ann");
        Assert.Equal("Ann", name.GetProperty("value"));

        Find(browser, "//option[@value='g']").SelectOption();
        Assert.Equal("g", Find(browser, "colors", ElementSearchBy.Id).GetProperty("value"));

        // The button has no action, so the URL stays on page one, while the link moves to page
        // two.
        Find(browser, "go", ElementSearchBy.Id).Click();
        Assert.Equal(fixture.Page("page1.html"), browser.URL);
        Find(browser, "next", ElementSearchBy.Id).Click();
        Assert.Equal(fixture.Page("page2.html"), browser.URL);
    }

    [Fact]
    public async Task ChildElements_All_AndFrames()
    {
        var browser = await fixture.LaunchAsync();
        var list = Find(browser, "list", ElementSearchBy.Id);
        Assert.Equal(["One", "Two", "Three"], list.GetChildElements().Select(item => item.GetText()));
        Assert.Equal(4, list.All().Count);

        // The id search also reaches the paragraph inside the iframe. GetFramesHtml then gives two
        // entries, with the frame's HTML second.
        Assert.Equal("Inside the frame", Find(browser, "framed", ElementSearchBy.Id).GetText());
        var frames = browser.GetFramesHtml();
        Assert.Equal(2, frames.Length);
        Assert.Contains("Inside the frame", frames[1]);
    }

    [Fact]
    public async Task Tabs_CreateListSwitch()
    {
        var browser = await fixture.LaunchAsync();
        browser.CreateTab();
        // CreateTab adds a blank tab, which is listed by title after the launched page.
        Assert.Equal(["Page One", "about:blank"], browser.GetOpenedTabs());

        browser.SwitchToTab("about:blank");
        Assert.Equal("about:blank", browser.URL);
        browser.SwitchToTab("Page One");
        Assert.Equal(fixture.Page("page1.html"), browser.URL);
    }

    [Fact]
    public async Task ScreenPosition_Highlight()
    {
        var browser = await fixture.LaunchAsync();
        var heading = Find(browser, "//h1");
        var box = heading.GetAbsolutePosition(5_000);
        Assert.True(box.Width > 0 && box.Height > 0);
        // The position must be the same on a second call, and the link further down the page must
        // have a larger Top.
        Assert.Equal(box, heading.GetAbsolutePosition(5_000));
        Assert.True(Find(browser, "next", ElementSearchBy.Id).GetAbsolutePosition(5_000).Top > box.Top);
        heading.Highlight(100);
    }

    [Fact]
    public async Task Picker_GivesTheXPathOfTheClickedElement()
    {
        // A browser is launched first so that the composite has an open browser to pick from.
        await fixture.LaunchAsync();
        // As the Studio picks: through the composite, where only the open browser takes part.
        var provider = new CompositeWebProvider([new ChromeBrowserProvider(), new YandexBrowserProvider()]);

        // The 20-second token bounds both the pick and the later XPath lookup.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // The pick is started before the click line is appended and awaited only afterwards, so it
        // is already waiting when the click arrives.
        var pick = provider.SelectElementAsync(new ElementSelectorOptions(), cancel.Token);
        File.AppendAllText(fixture.EventsFile, "click //button\n");
        // The click names "//button", but the result is the button's id-based XPath.
        Assert.Equal("//*[@id=\"go\"]", (await pick)?.XPath);
        Assert.Equal(3, (await provider.GetElementsByXPathAsync("//li", cancel.Token)).Count);
    }

    [Fact]
    public void OldChromeBrowser_GoesThroughTheSameService()
    {
        fixture.EndBrowsers();
        // This browser is built only after EndBrowsers, so its connection is the only one the
        // service sees.
        var browser = new ChromeBrowser(null!, fixture.Page("page1.html"), 20_000, CancellationToken.None);
        Assert.Equal(fixture.Page("page1.html"), browser.URL);
        Assert.Equal("Hello, robot", Find(browser, "//h1").GetText());
    }

    [Fact]
    public async Task GetChildElements_DoesNotSelectTheOption()
    {
        var browser = await fixture.LaunchAsync();
        // Reading an option's children returns none and leaves the select on its first value, "r".
        Assert.Empty(Find(browser, "//option[@value='b']").GetChildElements());
        Assert.Equal("r", Find(browser, "colors", ElementSearchBy.Id).GetProperty("value"));
    }

    [Theory]
    [InlineData("Firefox", "firefox")]
    [InlineData("Yandex", "yandex-browser-stable")]
    public async Task OtherBrowsers_ReportTheirOwnNames_AndCloseBrowserEndsThem(string browserName, string processName)
    {
        fixture.EndBrowsers();
        // The builder is chosen by the theory's browser name, and the expected process name
        // matches that browser's link name.
        var builder = browserName == "Firefox" ? CoreBrowserBuilder.Instance.UseFirefox() : CoreBrowserBuilder.Instance.UseYandex();
        WebBrowser browser = await builder.SetUrl(fixture.Page("page1.html")).SetTimeout(20_000).BuildAsync();
        Assert.Equal(browserName, browser.BrowserName);
        Assert.Equal(processName, browser.ProcessName);
        Assert.Equal(fixture.Page("page1.html"), browser.URL);

        browser.CloseBrowser();
        // CloseBrowser passes only if no host process remains within 5 000 ms.
        Assert.True(SpinWait.SpinUntil(() => fixture.HostProcesses().Count == 0, 5_000));
    }

    /// <summary>
    /// The search waits up to 5 000 ms and defaults to XPath. A null result throws XunitException
    /// naming the path, so the test fails with that message rather than a null reference.
    /// </summary>
    private static WebElement Find(WebBrowser browser, string path, ElementSearchBy searchBy = ElementSearchBy.XPath)
        => browser.FindElement(path, searchBy, 5_000, () => { }) ?? throw new Xunit.Sdk.XunitException($"{path} was not found.");
}
