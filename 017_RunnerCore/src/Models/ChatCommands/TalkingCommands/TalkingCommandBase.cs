using Runner.Core.Models.ChatCommands.ActionCommands;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Settings;

namespace Runner.Core.Models.ChatCommands.TalkingCommands;

/// <summary>
/// Common part of the talking commands: echoes the user's text, then the Runner answers in the
/// language chosen in the settings.
/// </summary>
public abstract class TalkingCommandBase : IChatTalkingCommand
{
    private string _message = string.Empty;
    private Language _language = Language.English;

    /// <inheritdoc />
    public abstract IEnumerable<CommandTemplate> CommandTemplates { get; }

    /// <inheritdoc />
    public void CreateArgs(string message, Language language, List<object> additionalData)
    {
        _message = message ?? string.Empty;
        _language = language;
    }

    /// <inheritdoc />
    public async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        await messagesManager.MakeAndSendUserMessage(_message, MessageReceiverContactType.Current);
        await messagesManager.MakeAndSendRunnerMessage(GetAnswer(_language));
    }

    /// <summary>The Runner's answer in the given language.</summary>
    protected abstract string GetAnswer(Language language);
}
