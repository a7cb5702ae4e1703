using Runner.Core.Models.Messages.MessagesManagement;

namespace Runner.Core.Models.Messages;

/// <summary>
/// One chat message: its text, who sent it, when, and its id. Messages sent to a history receiver
/// are stored as they are and read back the same.
/// </summary>
public interface IMessage
{
    Guid Id { get; }

    string Text { get; }

    MessageSenderType SenderType { get; }

    /// <summary>
    /// The name shown as the sender ("User" for the user's own messages); null shows the name of
    /// <see cref="SenderType"/>.
    /// </summary>
    string? SenderAlias { get; }

    /// <summary>Local time the message was made.</summary>
    DateTime DateTime { get; }

    MessageType Type { get; }

    /// <summary>
    /// The robot launch the message belongs to, or <c>ReservedGuids.NoLaunchGuidForMessage</c>.
    /// </summary>
    Guid LaunchId { get; }

    /// <summary>Links found in <see cref="Text"/>; filled by <c>IHyperlinkService</c>, not stored.</summary>
    List<MessageHyperlink> Hyperlinks { get; }
}
