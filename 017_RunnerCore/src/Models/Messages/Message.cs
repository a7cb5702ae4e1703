using System.Text.Json.Serialization;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Util;

namespace Runner.Core.Models.Messages;

/// <summary>
/// The message the Runner makes and stores; a new one gets a fresh id and the current local time.
/// </summary>
public class Message : IMessage
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public string Text { get; init; } = string.Empty;

    public MessageSenderType SenderType { get; init; }

    public string? SenderAlias { get; init; }

    public DateTime DateTime { get; init; } = DateTime.Now;

    public MessageType Type { get; init; }

    public Guid LaunchId { get; init; } = ReservedGuids.NoLaunchGuidForMessage;

    [JsonIgnore]
    public List<MessageHyperlink> Hyperlinks { get; } = new();

    public override string ToString() => $"{DateTime:G} {SenderAlias ?? SenderType.ToString()}: {Text}";
}
