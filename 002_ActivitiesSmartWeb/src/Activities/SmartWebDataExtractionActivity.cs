/*
 * Extracts tabular data from the current browser page with a GPT engine. Execute blocks on
 * ExecuteAsync, which first checks the engine, the minimum item count, the timeout and the column
 * definitions. It then builds one cancellation token bounded by the timeout and collects the
 * page's HTML elements through HtmlElementManager. Those elements, the column definitions and the
 * minimum item count go to the engine's ExtractTableDataAsync, and the resulting DataTable becomes
 * the ExtractedData output.
 */
using Activities.SmartWeb.Helpers;
using Activities.SmartWeb.Properties;
using Activities.Web;
using BR.Core;
using BR.Core.Attributes;
using BR.Extensions;
using EVVIVIO.GPT.Engine;
using EVVIVIO.GPT.Engine.Core;
using System.Data;

using Web.Core;

namespace Activities.SmartWeb.Activities;

[PathIndex([40, 145])]
[Image(typeof(SmartClick), $"{nameof(Activities)}.{nameof(SmartWeb)}.Icons.ClickAI.svg")]
[LocalizableDescription(
"SmartWebDataExtractionActivity_Description",
typeof(Resources))]
[LocalizableRepresentation(
"SmartWebDataExtractionActivity_Representation",
typeof(Resources))]
[LocalizableScreenName(
"SmartWebDataExtractionActivity_ScreenName",
typeof(Resources))]
public sealed class SmartWebDataExtractionActivity : ABrowserWithGPTEngineActivity
{
    [IsRequired(true)]
    [LocalizableScreenName("SmartWebDataExtractionActivity_MinExpectedItems_ScreenName",
        typeof(Resources))]
    [LocalizableDescription("SmartWebDataExtractionActivity_MinExpectedItems_Description",
        typeof(Resources))]
    public int MinExpectedItems { get; set; } = 8;

    [IsRequired(true)]
    [LocalizableScreenName("SmartWebDataExtractionActivity_ColumnsDefinition_ScreenName",
        typeof(Resources))]
    [LocalizableDescription("SmartWebDataExtractionActivity_ColumnsDefinition_Description",
        typeof(Resources))]
    public Dictionary<string, string>? ColumnsDefinition { get; set; }

    /// <summary>
    /// Execute returns void, so the async work is run to completion here, and GetResult rethrows
    /// any exception from ExecuteAsync.
    /// </summary>
    public override void Execute(int? optionID) =>
        ExecuteAsync().GetAwaiter().GetResult();

    private async Task ExecuteAsync()
    {
        BR.PropertyException.ThrowIfNull(GPTEngine, nameof(GPTEngine));
        // Zero or negative values throw before any browser work starts.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(MinExpectedItems);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(TimeoutSeconds);

        // Rejects both null and an empty dictionary, because the pattern only matches a non-null
        // dictionary whose Count is above zero.
        if (ColumnsDefinition is not { Count: > 0 })
        {
            throw new BR.PropertyException(
                nameof(ColumnsDefinition),
                Resources.SmartWebDataExtractionActivity_Message_ColumnsDefinitionIsEmpty);
        }

        // The same token is used for element collection and for the GPT call below.
        CancellationToken cancellationToken = base.CancellationToken
                    .WithTimeout(
                        TimeSpan.FromMilliseconds(TimeoutMilliseconds))
                    .Token;

        // The timeout in milliseconds also serves as the manager's wait time for each element
        // search.
        HtmlElementManager cacheManager = new(Browser, TimeoutMilliseconds);
        HtmlElement[] elements = cacheManager.GetHtmlElements(cancellationToken);

        ExtractedData = await GPTEngine.ExtractTableDataAsync(
            elements,
            this.ColumnsDefinition,
            this.MinExpectedItems,
            cancellationToken);
    }

    /// <summary>
    /// The activity's output. It stays unset if any check or step above throws.
    /// </summary>
    [IsOut(true, false)]
    [LocalizableScreenName("SmartWebDataExtractionActivity_ExtractedData_ScreenName",
        typeof(Resources))]
    [LocalizableDescription("SmartWebDataExtractionActivity_ExtractedData_Description",
        typeof(Resources))]
    public DataTable? ExtractedData { get; set; }
}
