namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// Who a chat message comes from. The view shows the sender's name for every kind except the
/// user's own messages and command echoes.
/// </summary>
public enum MessageSenderType
{
    /// <summary>The person at the keyboard.</summary>
    User,

    /// <summary>The Runner itself: notices, errors, licence and run messages.</summary>
    Runner,

    /// <summary>The text of a chat command run from the command panel.</summary>
    CommandExecution,

    /// <summary>A running robot: its log lines and its MessageBox / InputBox prompts.</summary>
    Robot,

    /// <summary>A plug-in custom contact.</summary>
    CustomContact,

    /// <summary>Chat decorations that are never stored, such as date separators.</summary>
    System
}
