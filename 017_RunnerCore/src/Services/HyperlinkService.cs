using System.Text.RegularExpressions;
using Runner.Core.Models.Messages;

namespace Runner.Core.Services;

/// <summary>
/// Finds web, ftp and file addresses (and bare "www." addresses) in a message's text and lists
/// them in the message's <see cref="IMessage.Hyperlinks"/>, so the chat can show them as links.
/// The scan runs on the caller's thread and is complete when the method returns.
/// </summary>
public partial class HyperlinkService : IHyperlinkService
{
    private const string TrailingPunctuation = ".,;:!?)]}'\"";

    public Task ScanHyperlinkAsync(IMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);

        message.Hyperlinks.Clear();

        if (string.IsNullOrEmpty(message.Text))
        {
            return Task.CompletedTask;
        }

        foreach (Match match in HyperlinkRegex().Matches(message.Text))
        {
            string text = match.Value.TrimEnd(TrailingPunctuation.ToCharArray());
            if (text.Length == 0)
            {
                continue;
            }

            string address = text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + text : text;
            if (Uri.TryCreate(address, UriKind.Absolute, out Uri? uri))
            {
                message.Hyperlinks.Add(new MessageHyperlink(text, uri, match.Index));
            }
        }

        return Task.CompletedTask;
    }

    [GeneratedRegex(@"(?:\b(?:https?|ftp)://|\bfile:///|\bwww\.)[^\s<>""]+", RegexOptions.IgnoreCase)]
    private static partial Regex HyperlinkRegex();
}
