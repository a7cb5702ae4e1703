/*
 * Checks Recorder rules that need no live desktop: reading and writing web XPaths, deriving a
 * scraper column from two picked cells, and round-tripping options. It also covers the view models
 * behind editing a column, scraping with a header row, and reordering recorded actions. View
 * models get their picker through the small Factory wrapper and the Picker helper. The scraping
 * test swaps in a table picker whose only working method returns a copy of a fixed table.
 * AvaloniaFact tests run on the headless UI dispatcher, which their view models and commands use.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Headless.XUnit;
using BR.Recorder;
using BR.XPath;
using EVVIVIO.Recorder;
using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Picker;

namespace Tests.Recorder;

/// <summary>The rules under the Recorder's jobs: web XPaths, columns from two cells, options, editing.</summary>
public class RecorderRulesTests
{
    /// <summary>
    /// Adapts a delegate to IAbstractFactory, so each Create call runs the delegate again.
    /// </summary>
    private sealed class Factory<T>(Func<T> create) : IAbstractFactory<T>
    {
        public T Create() => create();
    }

    /// <summary>
    /// A picker view model with no element pickers and default options, enough for view models that
    /// never pick.
    /// </summary>
    private static PickerViewModel Picker() => new(new ElementPickerFactory([]), new RecorderApplicationOptions());

    [Theory]
    [InlineData("//*[@id=\"go\"]", "//*[@id = 'go']")]
    [InlineData("/html[1]/body[1]/ul[1]/li[2]", "/html[1]/body[1]/ul[1]/li[2]")]
    public void Web_xpaths_are_read_and_written_back(string xpath, string written)
    {
        // Double quotes and unspaced equals signs are written back with single quotes and spaces,
        // while positional steps come back unchanged.
        Assert.Equal(written, XPathParser.ParseXpathToSettings(xpath).XPath);
    }

    [Fact]
    public void A_column_keeps_what_its_two_cells_share_and_cells_of_different_paths_make_none()
    {
        var columns = new ScraperXPathInfo();
        // The two cells differ in Name and Index but share Role, so only the shared predicate
        // stays on the last step.
        Assert.True(columns.AddColumn(
            XPathParser.ParseXpathToSettings("/app[@Name = 'a']/list/item[@Name = 'One' and @Index = '0' and @Role = 'x']"),
            XPathParser.ParseXpathToSettings("/app[@Name = 'a']/list/item[@Name = 'Two' and @Index = '1' and @Role = 'x']")));
        Assert.Equal("/app[@Name = 'a']/list/item[@Role = 'x']", columns.Columns[0].XPath);
        // The positional cells li[1] and li[3] differ only in their last position, so the column
        // drops it and matches every li.
        Assert.True(columns.AddColumn(
            XPathParser.ParseXpathToSettings("/html[1]/body[1]/ul[1]/li[1]"),
            XPathParser.ParseXpathToSettings("/html[1]/body[1]/ul[1]/li[3]")));
        Assert.Equal("/html[1]/body[1]/ul[1]/li", columns.Columns[1].XPath);

        // Cells side by side under their table: every fourth cell from the first picked one.
        Assert.True(columns.AddColumn(
            XPathParser.ParseXpathToSettings("/app/table[@Index = '0']/table_cell[@Name = 'Andrea' and @Index = '6']"),
            XPathParser.ParseXpathToSettings("/app/table[@Index = '0']/table_cell[@Name = 'Otto' and @Index = '10']")));
        // Traced: the picked indexes 6 and 10 are 4 apart, and 6 mod 4 is 2, so the column keeps
        // every cell whose Index mod 4 equals 2.
        Assert.Equal("/app/table[@Index = '0']/table_cell[@Index mod 4 = 2]", columns.Columns[2].XPath);

        // Paths of different depth, or of the same depth ending in different elements, make no
        // column and leave the list at three.
        Assert.False(columns.AddColumn(XPathParser.ParseXpathToSettings("/html/body/li"), XPathParser.ParseXpathToSettings("/html/body/ul/li")));
        Assert.False(columns.AddColumn(XPathParser.ParseXpathToSettings("/html/body/li"), XPathParser.ParseXpathToSettings("/html/body/p")));
        Assert.Equal(3, columns.Columns.Count);
    }

    [Fact]
    public void Options_round_trip_with_their_culture_and_an_unknown_culture_is_an_error()
    {
        var serializer = new RecorderApplicationOptionsJsonSerializer();
        var text = serializer.Serialize(new RecorderApplicationOptions
        {
            StartupAppMode = AppRunMode.Scraper,
            StartupRecorderPickerMode = RecorderOrPickerMode.Desktop,
            UiCultureOverride = System.Globalization.CultureInfo.GetCultureInfo("de-DE"),
            ScriptVariableNames = ["total"]
        });
        var options = serializer.Deserialize(text);
        Assert.Equal((AppRunMode.Scraper, RecorderOrPickerMode.Desktop, "de-DE", "total"),
            (options.StartupAppMode, options.StartupRecorderPickerMode, options.UiCultureOverride.Name, options.ScriptVariableNames.Single()));
        // An unknown culture name makes deserialization throw a JsonException.
        Assert.Throws<System.Text.Json.JsonException>(() => serializer.Deserialize("{\"UiCultureOverride\": \"xx-nowhere\"}"));
    }

    [AvaloniaFact]
    public async Task An_edited_column_xpath_takes_the_place_of_the_column_and_a_cancelled_edit_keeps_it()
    {
        var result = new ScrapingResultViewModel(new Factory<PickerViewModel>(Picker));
        var old = XPathParser.ParseXpathToSettings("/html/body/ul/li");
        var picked = XPathParser.ParseXpathToSettings("/html/body/ol/li");
        var confirm = true;
        // The handler plays the picker window. It checks that the edited column's settings are
        // passed in, puts the new XPath in place, then completes or cancels depending on confirm.
        result.ShowPickerWindowInteraction.RegisterHandler(async context =>
        {
            Assert.Same(old, context.Input.ElementInformationViewModel!.XPathSettings);
            context.Input.ElementInformationViewModel = new ElementInformationViewModel { XPathSettings = picked };
            await (confirm ? context.Input.CompleteCommand : context.Input.CancelCommand).Execute().ToTask();
            context.SetOutput(Unit.Default);
        });
        result.XpathSettings = [old];

        // A cancelled edit must leave the very same settings object in the list, and a completed
        // edit replaces it with the picked object.
        confirm = false;
        await result.EditXPathSettingsCommand.Execute(old).ToTask();
        Assert.Same(old, result.XpathSettings.Single());
        confirm = true;
        await result.EditXPathSettingsCommand.Execute(old).ToTask();
        Assert.Same(picked, result.XpathSettings.Single());
    }

    private sealed class TablePicker(DataTable table) : IElementPicker
    {
        public Task<HighlightResult> HighlightElementsAsync(string xpath, TimeSpan duration, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<ElementInformation> PickElementAsync(ElementPickOptions options, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<int> CountMatchingElementsAsync(string xpath, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<ScraperXPathInfo> PickStructElementsAsync(ElementPickOptions options, ScraperXPathInfo scraperXPathInfo = null!, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        /// <summary>
        /// Returns a copy, so every scrape starts from the fixed table and never from one the view
        /// model has already changed.
        /// </summary>
        public Task<DataTable> ScrapeStructElementsAsync(string xmlString, CancellationToken cancellationToken, Action checkPauseCancel, int maxRows = 0) => Task.FromResult(table.Copy());
    }

    [AvaloniaFact]
    public async Task The_first_row_made_the_header_before_a_scrape_goes_back_to_the_rows_when_the_option_is_switched_off()
    {
        var table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("Age");
        table.Rows.Add("Ann", "30");
        table.Rows.Add("Bob", "40");
        var result = new ScrapingResultViewModel(new Factory<PickerViewModel>(Picker))
        {
            ElementPicker = new TablePicker(table),
            XpathSettings = [XPathParser.ParseXpathToSettings("/html/body/ul/li"), XPathParser.ParseXpathToSettings("/html/body/ol/li")],
            UseFirstRowAsHeader = true,
        };

        // With the header option on, the first row's values become the column names.
        await result.ScrapDataCommand.Execute().ToTask();
        Assert.Equal(["Ann", "30"], result.DataTable!.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Turning the option off afterwards restores the original column names and puts the first
        // row back among the rows, without scraping again.
        result.UseFirstRowAsHeader = false;
        Assert.Equal(["Name", "Age"], result.DataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(["Ann", "Bob"], result.DataTable.Rows.Cast<DataRow>().Select(r => r[0]));
    }

    [AvaloniaFact]
    public void Recorded_actions_move_within_their_list_and_are_removed()
    {
        var list = new ObservableCollection<RecorderActionViewModel>();
        foreach (var text in new[] { "a", "b" })
        {
            list.Add(new RecorderActionViewModel(new TypeIntoElementRecorderAction { Text = text }, list, new ElementPickerFactory([]), new Factory<PickerViewModel>(Picker)));
        }

        var (first, second) = (list[0], list[1]);
        // The first item cannot move up. After the swap it is last, so it then cannot move down
        // either.
        Assert.False(first.MoveUpCommand.CanExecute.FirstAsync().Wait());
        second.MoveUpCommand.Execute().Subscribe();
        Assert.Equal([second, first], list);
        Assert.False(first.MoveDownCommand.CanExecute.FirstAsync().Wait());
        // Each view model was given the shared list, so removing deletes the item from that list.
        second.RemoveCommand.Execute().Subscribe();
        Assert.Equal([first], list);
        // The title joins the action type's label with its typed text.
        Assert.Equal("Type into element: a", first.Title);
    }
}
