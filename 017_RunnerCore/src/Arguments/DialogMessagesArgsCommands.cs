namespace Runner.Core.Arguments;

/// <summary>
/// Commands that act on the messages of a chat.
/// </summary>
public enum DialogMessagesArgsCommands
{
    /// <summary>Clears the chat's history.</summary>
    ClearDialogHistory
}
