using Runner.Core.ViewModels;

namespace Runner.Core.Arguments;

/// <summary>
/// A command on the messages of a chat; without a chat it applies to all chats.
/// </summary>
public class DialogMessagesArgs
{
    public DialogMessagesArgs(DialogMessagesArgsCommands command)
    {
        Command = command;
    }

    public DialogMessagesArgsCommands Command { get; }

    /// <summary>The chat the command is for; null means every chat.</summary>
    public ChatViewModel? ChatViewModel { get; set; }
}
