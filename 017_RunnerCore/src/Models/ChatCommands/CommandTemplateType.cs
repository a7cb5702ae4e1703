namespace Runner.Core.Models.ChatCommands;

/// <summary>
/// How a command template is matched against a chat message.
/// </summary>
public enum CommandTemplateType
{
    /// <summary>The text occurs anywhere in the message, ignoring case.</summary>
    CharactersChain,

    /// <summary>The text is one whole space-separated word of the message, ignoring case.</summary>
    Word
}
