namespace Runner.Core.Models.Messages;

/// <summary>
/// Which message types are conversation: stored in history, dated in the chat, counted as
/// unread, and replacing the empty-history placeholder.
/// </summary>
public static class MessageTypeExtensions
{
    /// <summary>
    /// False for chat decorations (date separators, the empty-history placeholder) and for
    /// chat-only messages (notices, the prompt to open the parameters window).
    /// </summary>
    public static bool IsConversation(this MessageType type) =>
        type is not (MessageType.SystemDate
            or MessageType.EmptyHistory
            or MessageType.Notice
            or MessageType.OpenParametersWindow);
}
