/*
 * Builds an absolute XPath for an accessible element, in the form that DbusXpathNavigator reads.
 * GetXPathToElementAsync walks parents up to the top, then emits one step per element from the top
 * down. Each step is the role name with spaces turned into underscores, followed by a bracket of
 * "@name='value'" predicates for the non-blank properties.
 */
using System.Linq;
using System.Runtime.Versioning;
using System.Text;

namespace Activities.Desktop.Linux.Core;

[SupportedOSPlatform("linux")]
internal static class AccessibleXpathBuilder
{
    public static async Task<string> GetXPathToElementAsync(this LinuxUIElement appRoot)
    {
        // Parents are pushed while walking up, so popping yields the topmost ancestor first, e.g.
        // "/application[...]/push_button[...]".
        var current = appRoot;
        Stack<LinuxUIElement> elementsStack = new Stack<LinuxUIElement>();

        while (current != null)
        {
            elementsStack.Push(current);
            current = await current.GetParentAsync().ConfigureAwait(false);
        }

        var strBuilder = new StringBuilder();
        while (elementsStack.TryPop(out var p))
            await strBuilder.Append('/').AddElementToXpathAsync(p).ConfigureAwait(false);

        return strBuilder.ToString();
    }

    private static async Task AddElementToXpathAsync(this StringBuilder stringBuilder, LinuxUIElement element)
    {
        stringBuilder.Append((await element.GetPropertyValueAsync("RoleName").ConfigureAwait(false)).Replace(' ', '_'));

        // SelectAwait keeps the order of propertyNames, so index i in the next Select maps each
        // value back to its own property name before blank values are dropped.
        var predicates = await LinuxUIElement.propertyNames.ToAsyncEnumerable()
            .SelectAwait(p => new ValueTask<string>(element.GetPropertyValueAsync(p)))
            .Select((value, i) => (Key: LinuxUIElement.propertyNames[i], Value: value))
            .Where(x => !string.IsNullOrWhiteSpace(x.Value))
            .Select(p => $"@{p.Key}={ToXPathLiteral(p.Value)}")
            .ToArrayAsync().ConfigureAwait(false);

        stringBuilder.Append('[').AppendJoin(" and ", predicates).Append(']');
    }

    // XPath 1.0 literals have no escapes, so a value holding an apostrophe is put in double quotes,
    // as XPathSettings writes it.
    private static string ToXPathLiteral(string value) => value.Contains('\'') ? $"\"{value}\"" : $"'{value}'";
}
