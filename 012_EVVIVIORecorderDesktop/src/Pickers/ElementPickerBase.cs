using System.Data;
using System.Xml.Linq;

using BR.XPath;

using EVVIVIO.Recorder.Picker;

namespace EVVIVIO.Recorder.Desktop.Pickers;

/// <summary>
/// What the web and the desktop pickers share: a column is picked as two of its cells, and the
/// pointpath columns are scraped as the texts of the elements each column's XPath finds.
/// </summary>
public abstract class ElementPickerBase : IElementPicker
{
    public abstract Task<HighlightResult> HighlightElementsAsync(string xpath, TimeSpan duration, CancellationToken cancellationToken = default);

    public abstract Task<int> CountMatchingElementsAsync(string xpath, CancellationToken cancellationToken = default);

    /// <summary>The element the user clicks, or null when the pick is cancelled.</summary>
    protected abstract Task<XPathSettings?> PickXPathAsync(ElementPickOptions options, CancellationToken cancellationToken);

    /// <summary>The texts of the elements that <paramref name="xpath"/> finds, in their order.</summary>
    protected abstract Task<IReadOnlyList<string?>> GetTextsAsync(string xpath, CancellationToken cancellationToken);

    /// <summary>Null when the user cancels the pick.</summary>
    public async Task<ElementInformation> PickElementAsync(ElementPickOptions options, CancellationToken cancellationToken = default)
    {
        var xpath = await PickXPathAsync(options, cancellationToken);
        return xpath == null ? null! : new ElementInformation(xpath);
    }

    /// <summary>
    /// The columns of <paramref name="scraperXPathInfo"/> and one more, of which the user picks two
    /// cells. A cancelled pick throws <see cref="OperationCanceledException"/>.
    /// </summary>
    public async Task<ScraperXPathInfo> PickStructElementsAsync(ElementPickOptions options, ScraperXPathInfo? scraperXPathInfo = null, CancellationToken cancellationToken = default)
    {
        var first = await PickXPathAsync(options, cancellationToken) ?? throw new OperationCanceledException();
        var second = await PickXPathAsync(options, cancellationToken) ?? throw new OperationCanceledException();
        var result = new ScraperXPathInfo();
        result.Columns.AddRange(scraperXPathInfo?.Columns ?? []);
        if (!result.AddColumn(first, second))
        {
            throw new InvalidOperationException($"The elements {first.XPath} and {second.XPath} are not in one column.");
        }

        return result;
    }

    /// <summary>
    /// One table column per <c>column</c> of the pointpath XML, named by its <c>name</c>; row i
    /// holds the i-th element that each column's XPath finds.
    /// </summary>
    public async Task<DataTable> ScrapeStructElementsAsync(string xmlString, CancellationToken cancellationToken, Action checkPauseCancel, int maxRows = 0)
    {
        var table = new DataTable();
        var cells = new List<IReadOnlyList<string?>>();
        foreach (var column in XDocument.Parse(xmlString).Descendants("column"))
        {
            checkPauseCancel();
            table.Columns.Add((string?)column.Attribute("name"), typeof(string));
            cells.Add(await GetTextsAsync((string?)column.Attribute("xpath") ?? "", cancellationToken));
        }

        var rows = cells.Count == 0 ? 0 : cells.Max(c => c.Count);
        if (maxRows > 0)
        {
            rows = Math.Min(rows, maxRows);
        }

        for (var i = 0; i < rows; i++)
        {
            checkPauseCancel();
            table.Rows.Add(cells.Select(c => i < c.Count ? c[i] : null).ToArray<object?>());
        }

        return table;
    }
}
