/*
 * Drives the Recorder app in its Recorder, Picker and Scraper run modes on the CoreBrowser
 * fixture's browser and checks the message each mode sends to its studio object. Each test
 * launches the browser, builds a RecorderHost with the mode and a matching studio, shows the
 * window and drives its buttons or view-model commands. Simulated user clicks and typing are fed
 * as lines appended to the fixture's events file. The test then awaits the studio's message and
 * the window closing. The asserted XPaths differ from those in the event lines, so they are the
 * ones the app builds for the element.
 */
using System.Reactive.Threading.Tasks;
using BR.Recorder;
using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.Desktop.Views.Picker;
using EVVIVIO.Recorder.Desktop.Views.Recorder;
using EVVIVIO.Recorder.Desktop.Views.Scraper;
using EVVIVIO.Recorder.Options;
using Avalonia.Headless.XUnit;
using Tests.Web;
using static Tests.Recorder.RecorderHost;

namespace Tests.Recorder;

/// <summary>The Recorder's three modes on the stand-in browser, from the window its start-up opens.</summary>
[Collection("CoreBrowser")]
public class RecorderWebTests(CoreBrowserFixture fixture)
{
    /// <summary>The user's click (or typing, with a tab and the text) as the stand-in browser takes it.</summary>
    private async Task UserAsync(string line)
    {
        // A fixed pause separates each event from the step before it; each event is one
        // newline-terminated line appended to the file, never overwriting earlier ones.
        await Task.Delay(700);
        await File.AppendAllTextAsync(fixture.EventsFile, line + "\n");
    }

    [AvaloniaFact]
    public async Task Recorder_sends_the_recorded_click_and_typing_to_the_studio()
    {
        // Every test launches the browser anew before building its host.
        await fixture.LaunchAsync();
        var studio = new RecorderStudio();
        // The Recorder and Web pair gives a RecorderWindow, which the cast below relies on; the
        // host is disposed when the test ends.
        using var host = new RecorderHost(AppRunMode.Recorder, RecorderOrPickerMode.Web, studio);
        var window = (RecorderWindow)host.Window;
        window.Show();

        // The button's content serves as the state: Start means idle and Pause means recording.
        // The command toggles between them, so the content is awaited before and after each press.
        await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Start"));
        window.startStopButton.Command!.Execute(null);
        await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Pause"));
        await UserAsync("click //button");
        // A typing line is tab-separated: the kind, the XPath and then the text.
        await UserAsync("type\t//input\thello robot");
        // One recorded action per event line, so recording is stopped only once both have arrived.
        await WaitUntilAsync(() => window.ViewModel!.RecordedActions.Count == 2);
        window.startStopButton.Command!.Execute(null);
        await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Start"));
        window.completeButton.Command!.Execute(null);

        // The click comes first and the typing second, in the order the events were written.
        var actions = (await studio.MessageAsync()).Actions;
        Assert.Equal("//*[@id = 'go']", Assert.IsType<ClickElementRecorderAction>(actions[0]).XPathSettings.XPath);
        var typing = Assert.IsType<TypeIntoElementRecorderAction>(actions[1]);
        Assert.Equal(("hello robot", "//*[@id = 'name']"), (typing.Text, typing.XPathSettings.XPath));
        // Completing also closes the window, which is awaited last.
        await WaitUntilAsync(() => !window.IsVisible);
    }

    [AvaloniaFact]
    public async Task Picker_sends_the_picked_reduced_and_checked_element_to_the_studio()
    {
        await fixture.LaunchAsync();
        var studio = new PickerStudio();
        using var host = new RecorderHost(AppRunMode.Picker, RecorderOrPickerMode.Web, studio);
        var window = (PickerWindow)host.Window;
        window.Show();
        var picker = window.ViewModel!;

        // The pick command is started before the click is written, so the running pick takes the
        // click; awaiting it afterwards returns once the element is taken.
        var pick = picker.PickElementCommand.Execute().ToTask();
        await UserAsync("click //li[2]");
        await pick;
        // Just after the pick the element has its full indexed path; Reduce then shortens it, and
        // Check counts the elements it matches, here exactly one.
        Assert.Equal("/html[1]/body[1]/ul[1]/li[2]", picker.ElementInformationViewModel!.XPathSettings.XPath);
        await picker.ReduceXPathCommand.Execute().ToTask();
        await picker.CheckXPathCommand.Execute().ToTask();
        Assert.Equal("Matching elements {1}", picker.MatchingElementsText);
        await picker.CompleteCommand.Execute().ToTask();

        var message = await studio.MessageAsync();
        // The studio receives the reduced path, //li[2], not the full one shown after the pick.
        Assert.Equal((RecorderOrPickerMode.Web, "//li[2]"), (message.PickerMode, message.XPathSettings.XPath));
        await WaitUntilAsync(() => !window.IsVisible);
    }

    [AvaloniaFact]
    public async Task Scraper_selects_a_column_and_the_next_page_previews_the_table_and_sends_the_pointpath()
    {
        await fixture.LaunchAsync();
        var studio = new ScraperStudio();
        using var host = new RecorderHost(AppRunMode.Scraper, RecorderOrPickerMode.Web, studio);
        var window = (ScraperWindow)host.Window;
        window.Show();
        var scraper = window.ViewModel!;
        var result = scraper.ScrapingResultViewModel;

        // Selection is started only after the toggleable content has loaded.
        await WaitUntilAsync(() => window.toggleableContent.IsLoaded);
        // Subscribe only starts the command; its result is observed through the data table rather
        // than awaited.
        scraper.EmptyViewModel.StartSelectionCommand.Execute().Subscribe();
        // Two items of the list are clicked, yet the preview below has three rows, so the app
        // widens the two picks to every li of the list.
        await UserAsync("click //li[1]");
        await UserAsync("click //li[3]");
        await WaitUntilAsync(() => result.DataTable?.Rows.Count == 3 && !result.IsLoading);
        Assert.True(scraper.IsSelectedXpathSettingsIsNotEmpty);
        Assert.Equal(["One", "Two", "Three"], result.DataTable!.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));

        // As with the pick, the command runs while the click on the link is written, and it is
        // awaited after the click.
        var nextPage = result.SelectNextPageElementCommand.Execute().ToTask();
        await UserAsync("click //a");
        await nextPage;
        await WaitUntilAsync(() => result.NextPageElementXPathSettings != null);

        await result.ShowDataTableCommand.Execute().ToTask();
        result.CompleteCommand.Execute().Subscribe();

        var message = await studio.MessageAsync();
        // The point path carries the widened column path, which has no index on li.
        Assert.Contains("xpath=\"/html[1]/body[1]/ul[1]/li\"", message.PointPath);
        Assert.Equal("//*[@id = 'next']", message.NextPageXPath);
        await WaitUntilAsync(() => !window.IsVisible);
    }
}
