namespace Runner.Core.Models.Messages;

/// <summary>
/// A link found in a message's text: where it is in the text and the address it opens.
/// </summary>
public class MessageHyperlink
{
    public MessageHyperlink(string text, Uri uri, int start)
    {
        Text = text;
        Uri = uri;
        Start = start;
    }

    /// <summary>The link as written in the message.</summary>
    public string Text { get; }

    /// <summary>The address to open; text starting with "www." gets the http scheme.</summary>
    public Uri Uri { get; }

    /// <summary>Index of the first character of <see cref="Text"/> in the message text.</summary>
    public int Start { get; }

    public int Length => Text.Length;
}
