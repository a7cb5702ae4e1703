/*
 * Sets up one headless Chromium session under Selenium that a whole test collection shares, and
 * uses it to check the browser wrapper's navigation, element search, frames, scripts, tabs and
 * timed search against two local HTML files. The fixture points the driver folder variable at a
 * temporary folder that holds a link to the system chromedriver before it creates the browser. On
 * disposal it closes the browser, restores the variable and deletes the folder. Every test calls
 * OpenPage first, because the browser lives on between tests and an earlier test may leave it on
 * the second page.
 */
using System.Diagnostics;
using Web.Core;
using Web.Core.Browsers.Selenium.Chrome;

namespace Tests.Web;

/// <summary>
/// Debian's chromium under Selenium, found through a driver folder of the tests' own (a link to
/// /usr/bin/chromedriver named by EVVIVIO_WEBDRIVERS_DIR), on two tiny local pages.
/// </summary>
public sealed class SeleniumFixture : IDisposable
{
    /// <summary>
    /// Captured before the constructor overwrites the variable so that Dispose can put it back; if
    /// the variable was unset this is null, and restoring null removes it again.
    /// </summary>
    private readonly string? _previousDriverFolder = Environment.GetEnvironmentVariable("EVVIVIO_WEBDRIVERS_DIR");
    /// <summary>
    /// Created with a unique name when the fixture is built; Dispose deletes everything under it,
    /// the link and both pages included.
    /// </summary>
    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("selenium-tests-");

    public SeleniumFixture()
    {
        var drivers = _folder.CreateSubdirectory("drivers").FullName;
        // The link is only usable where /usr/bin/chromedriver exists; the driver folder then
        // offers it under the plain name chromedriver.
        File.CreateSymbolicLink(Path.Combine(drivers, "chromedriver"), "/usr/bin/chromedriver");
        // Must be set before the browser is constructed at the end of this constructor, so that
        // the driver lookup sees this folder rather than the previous one.
        Environment.SetEnvironmentVariable("EVVIVIO_WEBDRIVERS_DIR", drivers);

        var pages = _folder.CreateSubdirectory("pages").FullName;
        File.WriteAllText(Path.Combine(pages, "second.html"), "<title>Second page</title><p id='second'>2</p>");
        // The page holds one element for each kind of search the tests use, and a relative link
        // that resolves to second.html in the same folder; the iframe's content comes from srcdoc,
        // so it needs no third file.
        File.WriteAllText(Path.Combine(pages, "page.html"), """
            <!DOCTYPE html><title>Selenium test page</title>
            <input id="name" name="who" class="field" type="text">
            <button id="btn" onclick="document.getElementById('out').textContent = 'clicked'">Press</button>
            <span id="out">idle</span>
            <select id="pick"><option>One</option><option>Two</option></select>
            <a id="link" href="second.html">Next</a>
            <iframe srcdoc="<p id='inner' class='deep'>inside</p>"></iframe>
            """);
        PageUrl = new Uri(Path.Combine(pages, "page.html")).AbsoluteUri;
        SecondUrl = new Uri(Path.Combine(pages, "second.html")).AbsoluteUri;

        // Headless new mode, no sandbox, and no use of /dev/shm, so the browser runs without a
        // display in small containers.
        Browser = new ChromeSeleniumBrowser("--headless=new", "--no-sandbox", "--disable-dev-shm-usage");
    }

    public ChromeSeleniumBrowser Browser { get; }

    public string PageUrl { get; }

    public string SecondUrl { get; }

    /// <summary>The test page, loaded afresh.</summary>
    public void OpenPage()
    {
        // Loading the page again gives each test the page as written, whatever an earlier test
        // typed, clicked or navigated to.
        Browser.Navigate(PageUrl, 10_000);
        Browser.WaitLoad();
    }

    public void Dispose()
    {
        // The finally block runs even if closing the browser throws, so the process-wide variable
        // is always restored and the folder always removed.
        try
        {
            Browser.CloseBrowser();
        }
        finally
        {
            Environment.SetEnvironmentVariable("EVVIVIO_WEBDRIVERS_DIR", _previousDriverFolder);
            _folder.Delete(true);
        }
    }
}

// Alone: the driver folder is set for the whole process while it runs.
[CollectionDefinition("Selenium", DisableParallelization = true)]
public class SeleniumCollection : ICollectionFixture<SeleniumFixture>
{
}

[Collection("Selenium")]
public class SeleniumTests(SeleniumFixture fixture)
{
    private readonly ChromeSeleniumBrowser _browser = fixture.Browser;

    /// <summary>
    /// Uses a zero timeout and a pause callback that does nothing, so the search makes one try; a
    /// miss becomes a test failure naming the way and path, for example "Id out is not found".
    /// </summary>
    private WebElement Find(string path, ElementSearchBy by = ElementSearchBy.XPath)
        => _browser.FindElement(path, by, 0, () => { }) ?? throw new Xunit.Sdk.XunitException($"{by} {path} is not found");

    [Fact]
    public void Navigates_reads_the_page_and_goes_back_and_forward()
    {
        fixture.OpenPage();
        Assert.Equal(fixture.PageUrl, _browser.URL);
        Assert.Contains("id=\"btn\"", _browser.GetHTML());

        _browser.Navigate(fixture.SecondUrl, 10_000);
        Assert.Equal(fixture.SecondUrl, _browser.URL);
        Assert.Contains("Second page", _browser.GetHTML());

        // Back and forward must move through the browser's history of the two pages loaded above.
        _browser.GoBack(10_000);
        Assert.Equal(fixture.PageUrl, _browser.URL);
        _browser.GoForward(10_000);
        Assert.Equal(fixture.SecondUrl, _browser.URL);
    }

    [Fact]
    public void Finds_elements_by_each_way_and_acts_on_them()
    {
        fixture.OpenPage();
        Assert.Equal("idle", Find("out", ElementSearchBy.Id).GetText());
        // Clicking runs the button's onclick handler, which changes the span's text from idle to
        // clicked.
        Find("//button[@id='btn']").Click();
        Assert.Equal("clicked", Find("out", ElementSearchBy.Id).GetText());

        // The class and name searches both reach the same input, so the text sent through one is
        // read back through the other.
        Find("field", ElementSearchBy.Class).SendKeys("hello");
        var input = Find("who", ElementSearchBy.Name);
        Assert.Equal("hello", input.GetProperty("value"));
        // GetText is required to return an input's typed value here, although an input has no
        // inner text.
        Assert.Equal("hello", input.GetText());

        Find("//select[@id='pick']/option[text()='Two']").SelectOption();
        var select = Find("pick", ElementSearchBy.Id);
        Assert.Equal("Two", select.GetProperty("value"));
        Assert.Equal(new[] { "One", "Two" }, select.GetChildElements().Select(option => option.GetText()));
        // The select counts its two options; the body holds the input, button, span, select, two
        // options, link and iframe, eight in all, which meets the lower bound of seven.
        Assert.Equal(2, select.All().Count);
        Assert.True(Find("/html/body").All().Count >= 7);
    }

    [Fact]
    public void Finds_elements_inside_the_frame_and_runs_scripts()
    {
        fixture.OpenPage();
        // The element sits inside the iframe, so a search by Id has to look into frames as well as
        // the top document.
        var inner = Find("inner", ElementSearchBy.Id);
        Assert.Equal("inside", inner.GetText());
        // The script sees the found element as element, and its return value comes back, here the
        // upper-case tag name.
        Assert.Equal("P", inner.MemberCall("return element.tagName"));
        Assert.Single(_browser.FindElements("deep", ElementSearchBy.Class, 0, () => { }));

        var position = Find("btn", ElementSearchBy.Id).GetAbsolutePosition(1_000);
        Assert.False(position.IsEmpty);
        Assert.True(position.Width > 0 && position.Height > 0);

        // The framed element lies within its frame, its frame's body lists it as a child, and it
        // is found again after a failed script of its own.
        Assert.True(Find("//iframe").GetAbsolutePosition(1_000).Contains(inner.GetAbsolutePosition(1_000).Location));
        Assert.Equal("inside", Find("//p[@id='inner']/..").GetChildElements().Single().GetText());
        Assert.ThrowsAny<Exception>(() => inner.MemberCall("throw new Error('failed')"));
        Assert.Equal("inside", inner.GetText());

        // The script's number result is returned as the string "3".
        Assert.Equal("3", _browser.ExecuteJSCode("return 1 + 2", 1_000));
    }

    [Fact]
    public void Opens_lists_and_switches_tabs_and_names_an_unknown_one()
    {
        fixture.OpenPage();
        // A new tab has no title yet, so tab titles are listed in opening order with an empty
        // string for it.
        _browser.CreateTab();
        Assert.Equal(new[] { "Selenium test page", "" }, _browser.GetOpenedTabs());

        // A trailing asterisk matches any title that begins with the text before it.
        _browser.SwitchToTab("Selenium*");
        Assert.Equal(fixture.PageUrl, _browser.URL);

        // An unknown title raises a plain Exception whose message includes the title that was
        // asked for.
        var error = Assert.Throws<Exception>(() => _browser.SwitchToTab("No such tab"));
        Assert.Contains("No such tab", error.Message);
        // Closes the new tab through the raw driver, taking the last handle, so later tests find
        // one tab; the next line is needed because the driver was left on the closed window.
        _browser.Driver.SwitchTo().Window(_browser.Driver.WindowHandles.Last()).Close();
        _browser.SwitchToTab("Selenium test page");
    }

    [Fact]
    public void Searching_with_a_timeout_waits_it_out_and_lets_the_run_pause_between_tries()
    {
        fixture.OpenPage();
        var delays = 0;
        var watch = Stopwatch.StartNew();

        // A 1.5 second timeout with a callback that counts pauses between tries, for an element
        // that never exists.
        var element = _browser.FindElement("//*[@id='missing']", ElementSearchBy.XPath, 1_500, () => delays++);

        watch.Stop();
        Assert.Null(element);
        // The wide upper bound leaves room for a slow driver, while at least two pauses show that
        // the search retried rather than waiting once.
        Assert.InRange(watch.ElapsedMilliseconds, 1_400, 5_000);
        Assert.InRange(delays, 2, 100);
    }
}
