/*
 * Finds and picks web elements through the CompositeWebProvider for the shared picker base.
 * Highlighting, counting and inner-text reading each ask the provider for the XPath's matches.
 * Picking parses the XPath of the user's selection into settings and attaches its screenshot when
 * one came back.
 */
using BR.Enums;
using BR.XPath;

using EVVIVIO.Recorder.Picker;

using Web.Core.VisualProvider;

namespace EVVIVIO.Recorder.Desktop.Pickers;

/// <summary>Picks and finds elements in the open browsers, through the suite's extension.</summary>
public sealed class WebBrowserElementPicker(CompositeWebProvider provider) : ElementPickerBase
{
    public override async Task<HighlightResult> HighlightElementsAsync(string xpath, TimeSpan duration, CancellationToken cancellationToken = default)
    {
        var elements = await provider.GetElementsByXPathAsync(xpath, cancellationToken);
        // Highlights run one after another on a pool thread, each for the full duration in
        // milliseconds, and the count returned is that of all matches.
        await Task.Run(() =>
        {
            foreach (var element in elements)
            {
                element.Highlight((int)duration.TotalMilliseconds);
            }
        }, cancellationToken);
        return new HighlightResult(elements.Count);
    }

    public override async Task<int> CountMatchingElementsAsync(string xpath, CancellationToken cancellationToken = default)
    {
        return (await provider.GetElementsByXPathAsync(xpath, cancellationToken)).Count;
    }

    protected override async Task<XPathSettings?> PickXPathAsync(ElementPickOptions options, CancellationToken cancellationToken)
    {
        var data = await provider.SelectElementAsync(new ElementSelectorOptions(), cancellationToken);
        if (data == null)
        {
            return null;
        }

        // The whole path is kept: unlike the desktop picker, this override never reads the
        // RootElementOnly option.
        var settings = XPathParser.ParseXpathToSettings(data.XPath);
        // A null or empty screenshot leaves the settings without one.
        if (!string.IsNullOrEmpty(data.ScreenShotBase64))
        {
            settings.SetScreenShotBase64(data.ScreenShotBase64);
        }

        return settings;
    }

    protected override async Task<IReadOnlyList<string?>> GetTextsAsync(string xpath, CancellationToken cancellationToken)
    {
        var elements = await provider.GetElementsByXPathAsync(xpath, cancellationToken);
        return await Task.Run(() => elements.Select(e => (string?)e.GetInnerText()).ToList(), cancellationToken);
    }
}
