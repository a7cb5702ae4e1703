/*
 * Finds and picks Linux desktop elements through the LinuxVisualProvider for the shared picker
 * base. Highlighting, counting and text reading all go through FindAsync, which asks the provider
 * for the XPath's matches and keeps only those that are UIElement. Picking asks the provider for a
 * user selection and turns it into XPath settings. When only the root is wanted, those settings
 * are trimmed to the application and its window.
 */
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core;

using BR.Enums;
using BR.XPath;

using EVVIVIO.Recorder.Picker;

namespace EVVIVIO.Recorder.Desktop.Pickers;

/// <summary>Picks and finds the elements of the Linux desktop's applications, over AT-SPI.</summary>
public sealed class LinuxDesktopElementPicker(LinuxVisualProvider provider) : ElementPickerBase
{
    /// <summary>The application and its window: what is left of a path when only the root element is wanted.</summary>
    private const int RootNodeCount = 2;

    public override async Task<HighlightResult> HighlightElementsAsync(string xpath, TimeSpan duration, CancellationToken cancellationToken = default)
    {
        var elements = await FindAsync(xpath, cancellationToken);
        // The highlights run one after another on a pool thread, each for the whole duration in
        // milliseconds. The count returned is that of all matches, e.g. 3 for three elements.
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
        return (await FindAsync(xpath, cancellationToken)).Count;
    }

    protected override async Task<XPathSettings?> PickXPathAsync(ElementPickOptions options, CancellationToken cancellationToken)
    {
        var data = await provider.SelectElementAsync(new ElementSelectorOptions(), cancellationToken);
        // A null selection, when nothing was picked, gives null settings, and the trimming below
        // is skipped.
        var settings = data == null ? null : provider.ConvertElementDataToXPath(data);
        if (settings != null && options.RootElementOnly)
        {
            // Removes trailing steps until RootNodeCount remain: a path of 5 nodes keeps its first
            // 2, and a path of 2 or fewer is left as it is.
            while (settings.Nodes.Count > RootNodeCount)
            {
                settings.Nodes.RemoveAt(settings.Nodes.Count - 1);
            }
        }

        return settings;
    }

    protected override async Task<IReadOnlyList<string?>> GetTextsAsync(string xpath, CancellationToken cancellationToken)
    {
        var elements = await FindAsync(xpath, cancellationToken);
        return await Task.Run(() => elements.Select(e => (string?)e.GetText()).ToList(), cancellationToken);
    }

    private async Task<IReadOnlyList<UIElement>> FindAsync(string xpath, CancellationToken cancellationToken)
    {
        // OfType drops any match that is not a UIElement, so highlights, counts and texts cover
        // only those.
        return (await provider.GetElementsByXPathAsync(xpath, cancellationToken)).OfType<UIElement>().ToList();
    }
}
