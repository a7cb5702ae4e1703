using System.Reactive.Concurrency;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.InterfaceOptions;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels.Contacts;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Common part of the action commands: making the arguments, echoing the command to the chat,
/// and running changes of view models on the main thread.
/// </summary>
/// <typeparam name="TArgs">The arguments type of the command.</typeparam>
public abstract class ChatActionCommandBase<TArgs> : IChatActionCommand
    where TArgs : ChatCommandArgs, new()
{
    private TArgs _args = new();

    /// <inheritdoc />
    public event EventHandler<UserInterfaceOptions>? UserInterfaceStateChanged;

    /// <inheritdoc />
    public abstract IEnumerable<CommandTemplate> CommandTemplates { get; }

    /// <inheritdoc />
    public IChatCommandArgs CommandArgs => _args;

    /// <summary>The arguments as their own type.</summary>
    protected TArgs Args => _args;

    /// <summary>The word of the command in its default chat text, for example "start".</summary>
    protected abstract string Verb { get; }

    /// <inheritdoc />
    public IChatCommandArgs CreateArgs(string message)
    {
        _args = new TArgs { MessageForChat = message };
        return _args;
    }

    /// <inheritdoc />
    public IChatCommandArgs CreateArgs(string message, Guid sourceContactGuid, Guid targetContactGuid, List<object> additionalData)
    {
        _args = new TArgs
        {
            MessageForChat = message,
            SourceContactGuid = sourceContactGuid,
            TargetContactGuid = targetContactGuid
        };
        ApplyAdditionalData(_args, additionalData ?? new List<object>());
        return _args;
    }

    /// <summary>Arguments acting on the contact itself, with the text the command panel shows.</summary>
    public IChatCommandArgs CreateDefaultArgs(IContact contact, List<object> additionalData)
    {
        ArgumentNullException.ThrowIfNull(contact);

        _args = new TArgs
        {
            MessageForChat = DefaultMessage(contact.DisplayStyle?.DisplayName ?? string.Empty),
            SourceContactGuid = contact.Guid,
            TargetContactGuid = contact.Guid,
            ContactPath = contact.Paths?.Path
        };
        ApplyAdditionalData(_args, additionalData ?? new List<object>());
        return _args;
    }

    /// <inheritdoc />
    public abstract Task Execute(ICommandExecutionService commandExecutionService);

    /// <summary>Takes what the command needs from the extra objects given with the arguments.</summary>
    protected virtual void ApplyAdditionalData(TArgs args, List<object> additionalData)
    {
    }

    /// <summary>The text of the command for the named contact, as the command panel sends it.</summary>
    protected string DefaultMessage(string contactName)
        => string.IsNullOrEmpty(contactName) ? $"Evvivio runner, {Verb}" : $"Evvivio runner, {Verb} \"{contactName}\"";

    /// <summary>
    /// Writes the command's text to the selected chat: as a command of the panel when it is the
    /// panel's text for the target, else as the user's message.
    /// </summary>
    protected Task EchoAsync(ICommandExecutionService commandExecutionService, ContactViewModel? target)
    {
        string? text = Args.ToCommandMessage();
        if (text is null)
        {
            return Task.CompletedTask;
        }

        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        bool fromPanel = target is not null && text == DefaultMessage(target.DisplayName);
        return fromPanel
            ? messagesManager.MakeAndSendCommandExecutionMessage(text, MessageReceiverContactType.Current)
            : messagesManager.MakeAndSendUserMessage(text, MessageReceiverContactType.Current);
    }

    /// <summary>A Runner message to the contact's own chat and history, whichever contact is selected.</summary>
    protected static Task SendToContactAsync(ICommandExecutionService commandExecutionService, ContactViewModel contact, string text,
                                             MessageType type = MessageType.Plain)
        => commandExecutionService.Managers.MessagesManager.MakeAndSendContactMessage(text, contact.Contact,
            commandExecutionService.Services.ContactSearchingService.GetChat(contact.ContactGuid), type);

    /// <summary>Asks the window to show (true) or hide (false) the commands panel.</summary>
    protected void RaiseUserInterfaceStateChanged(bool areVisibleCommands)
        => UserInterfaceStateChanged?.Invoke(this, new UserInterfaceOptions(areVisibleCommands));

    /// <summary>The contact the arguments target, of the given view model type; null when there is none.</summary>
    protected static T? FindContact<T>(ICommandExecutionService commandExecutionService, Guid contactGuid)
        where T : ContactViewModel
        => commandExecutionService.Services.ContactSearchingService.GetContact(contactGuid) as T;
}
