namespace Runner.Core.Models.ChatCommands;

/// <summary>
/// A command the user can give by typing in the chat.
/// </summary>
public interface IChatCommand
{
    /// <summary>The texts by which a message is recognised as this command.</summary>
    IEnumerable<CommandTemplate> CommandTemplates { get; }
}
