using Runner.Core.Util;

namespace Runner.Core.Models.Messages.Content;

/// <summary>
/// The content the Runner stores with its messages; a new one gets a fresh id and the current
/// local time.
/// </summary>
public class MessageContent : IContent
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public Guid MessageId { get; init; }

    public Guid LaunchId { get; init; } = ReservedGuids.NoLaunchGuidForMessage;

    public DateTime DateTime { get; init; } = DateTime.Now;

    public ContentType Type { get; init; }

    public string Text { get; init; } = string.Empty;
}
