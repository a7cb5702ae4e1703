using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Settings;

namespace Runner.Core.Models.ChatCommands.ActionCommands;

/// <summary>
/// A small-talk command to the Runner contact: it answers in the chat and does nothing else.
/// </summary>
public interface IChatTalkingCommand : IChatCommand
{
    /// <summary>Keeps the user's text and the language of the answer.</summary>
    void CreateArgs(string message, Language language, List<object> additionalData);

    /// <summary>Writes the user's text and the answer to the chat.</summary>
    Task Execute(ICommandExecutionService commandExecutionService);
}
