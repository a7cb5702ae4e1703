using System.Collections.Concurrent;
using System.IO.Abstractions;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Custom;
using Runner.Core.History.Files;
using Runner.Core.Localization;
using Runner.Core.Models.Messages.Content;
using Runner.Core.Services;
using Runner.Core.Util;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts;
using Runner.Logging;
using Splat;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// The heart of the chat: makes the Runner's messages and sends them to the right receivers (a
/// contact's chat and its history), loads history into chats in portions, and clears it.
/// <para>
/// Where a message goes: to the receivers of one kind (most often <see cref="MessageReceiverContactType.Current"/>,
/// the selected contact's chat and history); or to one contact, that is all receivers registered
/// for it plus its chat and history when the manager has seen them before; messages of a robot
/// launch go to the task contact that owns the launch. When no receiver is found, the message goes
/// to the selected contact. A message reaching a contact other than the selected one counts as
/// unread for it (<see cref="UnreadMessageService"/>).
/// </para>
/// The services are taken from Splat's locator (IHistoryService, IHyperlinkService), with the
/// file history and the default link scanner when none is registered.
/// </summary>
public class MessagesManager
{
    #region Private fields

    private static readonly Lazy<IHistoryService> FallbackHistoryService =
        new(() => new HistoryInFiles(new FileSystem()), LazyThreadSafetyMode.ExecutionAndPublication);

    private readonly IHistoryService _historyService;
    private readonly IHyperlinkService _hyperlinkService;

    /// <summary>Chats and contacts seen in receivers or selections, by contact id.</summary>
    private readonly ConcurrentDictionary<Guid, ChatViewModel> _knownChats = new();
    private readonly ConcurrentDictionary<Guid, IContact> _knownContacts = new();

    /// <summary>Custom contacts whose output is forwarded to their receivers.</summary>
    private readonly ConcurrentDictionary<Guid, CustomContact> _subscribedCustomContacts = new();

    /// <summary>Per custom contact being listened to, the deliveries of its output not finished yet.</summary>
    private readonly ConcurrentDictionary<Guid, ConcurrentBag<Task>> _listenedCustomContacts = new();

    private volatile ChatViewModel? _currentChat;

    #endregion

    #region Constructor

    public MessagesManager()
    {
        _historyService = GetHistoryService();
        _hyperlinkService = Locator.Current.GetService<IHyperlinkService>() ?? new HyperlinkService();
    }

    #endregion

    #region Properties

    /// <summary>The registered receivers and the delivery of messages to them.</summary>
    public MessagesSender MessagesSender { get; } = new();

    #endregion

    #region Receivers and history

    /// <summary>The registered history service, or one history in files shared by all users.</summary>
    internal static IHistoryService GetHistoryService() =>
        Locator.Current.GetService<IHistoryService>() ?? FallbackHistoryService.Value;

    /// <summary>
    /// Makes the contact the selected one: its chat and history become the
    /// <see cref="MessageReceiverContactType.Current"/> receivers, and its messages are read.
    /// </summary>
    public void SetNewReceiversForOneType(ChatViewModel chatViewModel, IContact contact)
    {
        ArgumentNullException.ThrowIfNull(chatViewModel);
        ArgumentNullException.ThrowIfNull(contact);

        Remember(chatViewModel, contact);
        MessagesSender.ReplaceReceivers(MessageReceiverContactType.Current, new IMessageReceiver[]
        {
            new ChatMessageReceiver(chatViewModel, MessageReceiverContactType.Current),
            new HistoryMessageReceiver(contact, MessageReceiverContactType.Current)
        });

        _currentChat = chatViewModel;
        UnreadMessageService.ClearUnreadMessages(contact.Guid);
    }

    /// <summary>Loads the first (or next older) history portion of the contact into its chat.</summary>
    public Task LoadPartialChatHistoryAsync(ContactViewModel contactViewModel, ChatViewModel chatViewModel)
    {
        ArgumentNullException.ThrowIfNull(contactViewModel);
        return UploadPartialChatHistoryAsync(contactViewModel.Contact, chatViewModel);
    }

    /// <summary>
    /// Loads the next older history portion of the contact into its chat, marks the chat
    /// initialized and tells it whether older history is left.
    /// </summary>
    public async Task UploadPartialChatHistoryAsync(IContact contact, ChatViewModel chatViewModel)
    {
        ArgumentNullException.ThrowIfNull(contact);
        ArgumentNullException.ThrowIfNull(chatViewModel);

        Remember(chatViewModel, contact);

        List<IMessage> portion = await _historyService.LoadMessageHistoryAsync(contact).ConfigureAwait(false);
        foreach (IMessage message in portion)
        {
            await _hyperlinkService.ScanHyperlinkAsync(message).ConfigureAwait(false);
        }

        await chatViewModel.AddHistoryMessagesAsync(portion).ConfigureAwait(false);

        DateTime firstStored = portion.Count == 0
            ? DateTime.MinValue
            : await _historyService.GetFirstMessageDate(contact).ConfigureAwait(false);

        await OnMainThread(() =>
        {
            chatViewModel.CanLoadMoreHistory = firstStored != DateTime.MinValue &&
                                               chatViewModel.OldestMessageDate is { } oldest &&
                                               oldest > firstStored;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Deletes the contact's stored history, empties its chat (to be loaded afresh) and its unread
    /// counter.
    /// </summary>
    public async Task ClearHistoryAsync(ChatViewModel chatViewModel, IContact contact)
    {
        ArgumentNullException.ThrowIfNull(chatViewModel);
        ArgumentNullException.ThrowIfNull(contact);

        string? historyFolder = contact.Paths?.HistoryFolder;
        if (!string.IsNullOrWhiteSpace(historyFolder))
        {
            await _historyService.RemoveHistoryAsync(historyFolder).ConfigureAwait(false);
        }

        await chatViewModel.ClearAsync().ConfigureAwait(false);
        UnreadMessageService.ClearUnreadMessages(contact.Guid);
        RunnerLogger.Info($"History of contact {contact.Guid} cleared");
    }

    #endregion

    #region Custom contacts

    /// <summary>Forwards the custom contact's output to its receivers; its chat is remembered.</summary>
    public void SubscribeCustomContactToEvents(ChatViewModel chatViewModel, CustomContact customContact)
    {
        ArgumentNullException.ThrowIfNull(chatViewModel);
        ArgumentNullException.ThrowIfNull(customContact);

        Remember(chatViewModel, customContact);
        SubscribeToCustomContactEvents(customContact);
    }

    /// <summary>Forwards the custom contact's output to its receivers; subscribing twice has no effect.</summary>
    public void SubscribeToCustomContactEvents(CustomContact customContact)
    {
        ArgumentNullException.ThrowIfNull(customContact);

        _knownContacts[customContact.Guid] = customContact;
        if (_subscribedCustomContacts.TryAdd(customContact.Guid, customContact))
        {
            customContact.MessageSent += OnCustomContactMessageSent;
        }
    }

    /// <summary>Stops forwarding the custom contact's output.</summary>
    public void UnsubscribeFromCustomContactEvents(CustomContact customContact)
    {
        ArgumentNullException.ThrowIfNull(customContact);

        if (_subscribedCustomContacts.TryRemove(customContact.Guid, out CustomContact? subscribed))
        {
            subscribed.MessageSent -= OnCustomContactMessageSent;
        }

        _listenedCustomContacts.TryRemove(customContact.Guid, out _);
    }

    /// <summary>
    /// Starts collecting the deliveries of the custom contact's output, so that
    /// <see cref="FinishListenCustomContactAsync"/> can wait for them.
    /// </summary>
    public void StartListenCustomContact(Guid contactGuid)
    {
        _listenedCustomContacts.TryAdd(contactGuid, new ConcurrentBag<Task>());
    }

    /// <summary>
    /// Waits until the output the custom contact gave while listened to has been delivered, then
    /// stops listening. Calling it when not listening does nothing.
    /// </summary>
    public async Task FinishListenCustomContactAsync(Guid contactGuid)
    {
        if (!_listenedCustomContacts.TryRemove(contactGuid, out ConcurrentBag<Task>? deliveries))
        {
            return;
        }

        try
        {
            await Task.WhenAll(deliveries).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            RunnerLogger.Error($"Output of custom contact {contactGuid} was not fully delivered: {exception.Message}");
        }
    }

    /// <summary>
    /// One message of a custom contact (its text followed by its further pieces) goes to all the
    /// contact's receivers; while the contact is listened to, the delivery is kept to be waited for.
    /// </summary>
    private void OnCustomContactMessageSent(object? sender, CustomContactInputData data)
    {
        if (data is null)
        {
            return;
        }

        Guid contactGuid = sender is CustomContact customContact ? customContact.Guid : data.ContactGuid;
        _knownContacts.TryGetValue(contactGuid, out IContact? contact);

        IEnumerable<string> pieces = new[] { data.Text }
            .Concat(data.AllContent?.Select(x => x.Text) ?? Enumerable.Empty<string>())
            .Where(x => !string.IsNullOrEmpty(x));
        string text = string.Join(Environment.NewLine, pieces);
        if (text.Length == 0)
        {
            return;
        }

        var message = data.MessageType switch
        {
            CustomContactMessageType.User => new Message
            {
                Text = text,
                SenderType = MessageSenderType.User,
                SenderAlias = MessageSenderViewModel.SelfUserAlias,
                DateTime = data.DateTime
            },
            _ => new Message
            {
                Text = text,
                SenderType = MessageSenderType.CustomContact,
                SenderAlias = GetCustomContactAlias(contact, null),
                Type = data.MessageType == CustomContactMessageType.Error ? MessageType.Error : MessageType.Plain,
                DateTime = data.DateTime
            }
        };

        Task delivery = SendAsync(message, ReceiversOfContact(contactGuid));
        if (_listenedCustomContacts.TryGetValue(contactGuid, out ConcurrentBag<Task>? deliveries))
        {
            deliveries.Add(delivery);
        }
    }

    #endregion

    #region User and Runner messages

    /// <summary>The user's text, to the receivers of the given kind.</summary>
    public Task MakeAndSendUserMessage(string text, MessageReceiverContactType contactType)
    {
        var message = new Message
        {
            Text = text ?? string.Empty,
            SenderType = MessageSenderType.User,
            SenderAlias = MessageSenderViewModel.SelfUserAlias
        };
        return SendAsync(message, ReceiversOfType(contactType));
    }

    /// <summary>The text of a chat command run from the command panel, to the receivers of the given kind.</summary>
    public Task MakeAndSendCommandExecutionMessage(string text, MessageReceiverContactType contactType = MessageReceiverContactType.Current)
    {
        return SendAsync(new Message { Text = text ?? string.Empty, SenderType = MessageSenderType.CommandExecution },
            ReceiversOfType(contactType));
    }

    /// <summary>An error report of the Runner, to the receivers of the given kind.</summary>
    public Task MakeAndSendErrorMessage(string text, MessageReceiverContactType contactType = MessageReceiverContactType.Current)
    {
        return SendAsync(RunnerMessage(text, MessageType.Error), ReceiversOfType(contactType));
    }

    /// <summary>A Runner message to the selected contact's chat and history.</summary>
    public Task MakeAndSendRunnerMessage(string text)
    {
        return SendAsync(RunnerMessage(text), ReceiversOfType(MessageReceiverContactType.Current));
    }

    /// <summary>A Runner notice to the selected contact's chat only; it is not stored.</summary>
    public Task MakeAndSendRunnerMessageToChatOnly(string text)
    {
        return SendAsync(RunnerMessage(text, MessageType.Notice),
            ChatsOnly(ReceiversOfType(MessageReceiverContactType.Current)));
    }

    /// <summary>A Runner notice to every chat the manager knows; it is not stored.</summary>
    public Task MakeAndSendRunnerMessageToAllChats(string text)
    {
        Learn();
        IEnumerable<ChatViewModel> chats = _knownChats.Values
            .Concat(MessagesSender.Receivers.OfType<ChatMessageReceiver>().Select(x => x.ChatViewModel))
            .Distinct();

        return SendAsync(RunnerMessage(text, MessageType.Notice),
            chats.Select(x => (IMessageReceiver)new ChatMessageReceiver(x, MessageReceiverContactType.Current)).ToList());
    }

    /// <summary>Asks the user, in the selected contact's chat, to open the project's parameters window.</summary>
    public Task MakeAndSendRunnerOpenWindowMessage()
    {
        return SendAsync(RunnerMessage(Resources.MessagesManager_OpenParametersWindow, MessageType.OpenParametersWindow),
            ChatsOnly(ReceiversOfType(MessageReceiverContactType.Current)));
    }

    /// <summary>A Runner message about a master connection, to the selected contact's chat and history.</summary>
    public Task MakeAndSendBaseConnectionMessage(string text)
    {
        return SendAsync(RunnerMessage(text), ReceiversOfType(MessageReceiverContactType.Current));
    }

    /// <summary>A Runner message to one contact (a task impact or master connection, say), to all its receivers.</summary>
    public Task MakeAndSendContactMessage(string text, Guid contactGuid)
    {
        return SendAsync(RunnerMessage(text), ReceiversOfContact(contactGuid));
    }

    /// <summary>A Runner message to the contact's chat (which the manager may not know yet) and history.</summary>
    public Task MakeAndSendContactMessage(string text, IContact contact, ChatViewModel? chatViewModel, MessageType type = MessageType.Plain)
    {
        ArgumentNullException.ThrowIfNull(contact);
        if (chatViewModel is not null)
        {
            Remember(chatViewModel, contact);
        }

        return SendAsync(RunnerMessage(text, type), ReceiversOfContact(contact.Guid));
    }

    #endregion

    #region Robot activity messages

    /// <summary>
    /// A robot's MessageBox or InputBox prompt (<paramref name="type"/> "MessageBox" or "InputBox"),
    /// to the task contact of the launch.
    /// </summary>
    public Task MakeAndSendActivityMessage(string type, string title, string text, bool isSelectFile, Guid launchId)
    {
        IReadOnlyList<IMessageReceiver> receivers = ReceiversOfLaunch(launchId, out IContact? contact);
        MessageType messageType = string.Equals(type, "InputBox", StringComparison.OrdinalIgnoreCase)
            ? isSelectFile ? MessageType.FileInputBox : MessageType.InputBox
            : MessageType.MessageBox;

        var message = new Message
        {
            Text = string.IsNullOrWhiteSpace(title) ? text ?? string.Empty : $"{title}{Environment.NewLine}{text}",
            SenderType = MessageSenderType.Robot,
            SenderAlias = contact?.DisplayStyle?.DisplayName,
            Type = messageType,
            LaunchId = launchId
        };
        return SendAsync(message, receivers);
    }

    /// <summary>Tells that the robot's message box closes by itself after the timeout in seconds.</summary>
    public Task MakeAndSendActivityMessageBoxTimeoutMessage(int timeout, Guid launchId)
    {
        return SendToLaunch(string.Format(Resources.MessagesManager_ActivityMessageBoxTimeout, timeout), launchId);
    }

    /// <summary>Tells that the robot goes on with an empty answer after the timeout in seconds.</summary>
    public Task MakeAndSendActivityInputBoxTimeoutMessage(int timeout, Guid launchId)
    {
        return SendToLaunch(string.Format(Resources.MessagesManager_ActivityInputBoxTimeout, timeout), launchId);
    }

    /// <summary>Tells that the robot waits until an answer is sent in the chat.</summary>
    public Task MakeAndSendActivityInputBoxPostMessage(Guid launchId)
    {
        return SendToLaunch(Resources.MessagesManager_ActivityInputBoxPost, launchId);
    }

    /// <summary>Tells the Runner contact that the named task's robot waits for the user.</summary>
    public Task MakeAndSendActivityRunnerMessage(string displayName, Guid launchId)
    {
        return SendToRunnerContact(string.Format(Resources.MessagesManager_ActivityRunner, displayName), launchId);
    }

    /// <summary>Tells the Runner contact that the named task's robot got no answer in time and went on.</summary>
    public Task MakeAndSendActivityRunnerTimeoutMessage(string displayName, Guid launchId)
    {
        return SendToRunnerContact(string.Format(Resources.MessagesManager_ActivityRunnerTimeout, displayName), launchId);
    }

    /// <summary>Tells the Runner contact that the user let the named task's robot go on.</summary>
    public Task MakeAndSendActivityRunnerUserContinueMessage(string displayName, Guid launchId)
    {
        return SendToRunnerContact(string.Format(Resources.MessagesManager_ActivityRunnerUserContinue, displayName), launchId);
    }

    #endregion

    #region Robot run messages

    /// <summary>
    /// Tells, in the named task's chat, which licence the run goes with: none, the local one, a
    /// competitive one or one from the master's pool (the first flag set wins, in that order).
    /// </summary>
    public Task MakeAndSendLicenseMessage(string displayName, bool none, bool local, bool competitive, bool master)
    {
        string format = none ? Resources.MessagesManager_LicenseNone
            : local ? Resources.MessagesManager_LicenseLocal
            : competitive ? Resources.MessagesManager_LicenseCompetitive
            : master ? Resources.MessagesManager_LicenseMaster
            : Resources.MessagesManager_LicenseNone;

        return SendAsync(RunnerMessage(string.Format(format, displayName)), ReceiversOfTaskNamed(displayName));
    }

    public Task MakeAndSendMessageOnStartRobot(string displayName, Guid launchId)
    {
        return SendToLaunch(string.Format(Resources.MessagesManager_RobotStarted, displayName), launchId);
    }

    public Task MakeAndSendMessageOnStopRobot(string displayName, Guid launchId)
    {
        return SendToLaunch(string.Format(Resources.MessagesManager_RobotStopped, displayName), launchId);
    }

    public Task MakeAndSendMessageOnFinishRobot(string displayName, Guid launchId)
    {
        return SendToLaunch(string.Format(Resources.MessagesManager_RobotFinished, displayName), launchId);
    }

    /// <summary>The parameters (JSON) the launch was started with.</summary>
    public Task MakeAndSendParametersMessage(string parameters, Guid launchId)
    {
        IReadOnlyList<IMessageReceiver> receivers = ReceiversOfLaunch(launchId, out _);
        var message = RunnerMessage(string.Format(Resources.MessagesManager_Parameters, parameters), MessageType.Parameters, launchId);
        return SendAsync(message, receivers);
    }

    /// <summary>Tells, in the named task's chat, that its robot could not start and why.</summary>
    public Task MakeAndSendStartRobotExceptionMessage(string displayName, string exceptionMessage)
    {
        return SendAsync(RunnerMessage(string.Format(Resources.MessagesManager_StartRobotException, displayName, exceptionMessage), MessageType.Error),
            ReceiversOfTaskNamed(displayName));
    }

    /// <summary>
    /// Reports a robot's error to the task contact of the launch; the stack trace is stored as the
    /// message's content.
    /// </summary>
    public async Task MakeAndSendRobotExecutionExceptionMessage(string runnerMessage, string exceptionMessage, string stackTrace, Guid launchId)
    {
        IReadOnlyList<IMessageReceiver> receivers = ReceiversOfLaunch(launchId, out IContact? contact);
        string text = string.IsNullOrWhiteSpace(exceptionMessage)
            ? runnerMessage ?? string.Empty
            : $"{runnerMessage}{Environment.NewLine}{exceptionMessage}";
        Message message = RunnerMessage(text, MessageType.Error, launchId);

        Task delivery = SendAsync(message, receivers);

        contact ??= receivers.OfType<HistoryMessageReceiver>().Select(x => x.Contact).FirstOrDefault();
        if (contact is not null && !string.IsNullOrWhiteSpace(stackTrace))
        {
            await WriteSafelyAsync(_historyService.WriteContent(contact, new MessageContent
            {
                MessageId = message.Id,
                LaunchId = launchId,
                DateTime = message.DateTime,
                Type = ContentType.StackTrace,
                Text = stackTrace
            })).ConfigureAwait(false);
        }

        await delivery.ConfigureAwait(false);
    }

    /// <summary>
    /// Log lines of a launch as one robot message to the launch's task contact; each line is also
    /// stored in the launch's log.
    /// </summary>
    public async Task MakeAndSendRobotLogMessage(IReadOnlyList<string> lines, Guid launchId, string displayName)
    {
        ArgumentNullException.ThrowIfNull(lines);
        if (lines.Count == 0)
        {
            return;
        }

        IReadOnlyList<IMessageReceiver> receivers = ReceiversOfLaunch(launchId, out IContact? contact);
        var message = new Message
        {
            Text = string.Join(Environment.NewLine, lines),
            SenderType = MessageSenderType.Robot,
            SenderAlias = string.IsNullOrEmpty(displayName) ? contact?.DisplayStyle?.DisplayName : displayName,
            Type = MessageType.RobotLog,
            LaunchId = launchId
        };

        Task delivery = SendAsync(message, receivers);

        contact ??= receivers.OfType<HistoryMessageReceiver>().Select(x => x.Contact).FirstOrDefault();
        if (contact is not null)
        {
            foreach (string line in lines)
            {
                await WriteSafelyAsync(_historyService.WriteRobotLogContent(contact, new MessageContent
                {
                    MessageId = message.Id,
                    LaunchId = launchId,
                    DateTime = message.DateTime,
                    Type = ContentType.RobotLog,
                    Text = line
                })).ConfigureAwait(false);
            }
        }

        await delivery.ConfigureAwait(false);
    }

    #endregion

    #region Custom contact messages

    /// <summary>
    /// A hello message of a custom contact just added, to its chat only (not stored); the sender
    /// shown is <paramref name="from"/>, else the contact's name.
    /// </summary>
    public Task MakeAndSendCustomContactHelloMessageAsync(string text, Guid contactGuid, string? from)
    {
        IReadOnlyList<IMessageReceiver> receivers = MessagesSender.GetReceivers(x =>
            x.ContactType == MessageReceiverContactType.JustAdded && x.ContactGuid == contactGuid);
        if (receivers.Count == 0)
        {
            receivers = ChatsOnly(ReceiversOfContact(contactGuid));
        }

        _knownContacts.TryGetValue(contactGuid, out IContact? contact);
        var message = new Message
        {
            Text = text ?? string.Empty,
            SenderType = MessageSenderType.CustomContact,
            SenderAlias = GetCustomContactAlias(contact, from),
            Type = MessageType.Notice
        };
        return SendAsync(message, receivers);
    }

    /// <summary>Reports, in the Runner contact's chat, that a custom contact could not be made.</summary>
    public Task MakeAndSendCustomContactCreatingErrorMessageAsync(string errorText, string exceptionMessage)
    {
        return SendAsync(RunnerMessage(JoinLines(errorText, exceptionMessage), MessageType.Error),
            ReceiversOfContact(ReservedGuids.RunnerContactGuid));
    }

    /// <summary>Reports, to the custom contact, that executing a message failed.</summary>
    public Task MakeAndSendCustomContactExecutingErrorMessage(string errorText, string exceptionMessage, Guid contactGuid)
    {
        return SendAsync(RunnerMessage(JoinLines(errorText, exceptionMessage), MessageType.Error),
            ReceiversOfContact(contactGuid));
    }

    #endregion

    #region Private methods

    private static Message RunnerMessage(string text, MessageType type = MessageType.Plain, Guid? launchId = null) => new()
    {
        Text = text ?? string.Empty,
        SenderType = MessageSenderType.Runner,
        Type = type,
        LaunchId = launchId ?? ReservedGuids.NoLaunchGuidForMessage
    };

    private static string JoinLines(string first, string second) =>
        string.IsNullOrWhiteSpace(second) ? first ?? string.Empty : $"{first}{Environment.NewLine}{second}";

    private static string? GetCustomContactAlias(IContact? contact, string? from) =>
        !string.IsNullOrEmpty(from) ? from : contact?.DisplayStyle?.DisplayName;

    private Task SendToLaunch(string text, Guid launchId)
    {
        IReadOnlyList<IMessageReceiver> receivers = ReceiversOfLaunch(launchId, out _);
        return SendAsync(RunnerMessage(text, MessageType.Plain, launchId), receivers);
    }

    private Task SendToRunnerContact(string text, Guid launchId)
    {
        return SendAsync(RunnerMessage(text, MessageType.Plain, launchId), ReceiversOfContact(ReservedGuids.RunnerContactGuid));
    }

    /// <summary>
    /// Scans the message for links, counts it as unread for the contacts it reaches other than the
    /// selected one, and delivers it. The receivers were picked by the caller before this point.
    /// </summary>
    private async Task SendAsync(Message message, IReadOnlyList<IMessageReceiver> receivers)
    {
        // The default scanner completes at once, so the deliveries below are still queued in the
        // order the messages were made.
        await _hyperlinkService.ScanHyperlinkAsync(message).ConfigureAwait(false);
        CountUnread(message, receivers);
        await MessagesSender.SendAsync(message, receivers).ConfigureAwait(false);
    }

    private void CountUnread(IMessage message, IReadOnlyList<IMessageReceiver> receivers)
    {
        if (!message.Type.IsConversation() || message.SenderType is MessageSenderType.User or MessageSenderType.CommandExecution)
        {
            return;
        }

        Guid? currentContact = _currentChat?.ContactGuid;
        foreach (Guid contactGuid in receivers.Select(x => x.ContactGuid).Distinct())
        {
            if (contactGuid != currentContact)
            {
                UnreadMessageService.AddUnreadMessage(contactGuid, message.Id);
            }
        }
    }

    private static async Task WriteSafelyAsync(Task write)
    {
        try
        {
            await write.ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            RunnerLogger.Error($"Message content was not stored: {exception.Message}");
        }
    }

    private void Remember(ChatViewModel chatViewModel, IContact contact)
    {
        _knownChats[contact.Guid] = chatViewModel;
        _knownContacts[contact.Guid] = contact;
    }

    /// <summary>Remembers the chats and contacts of the registered receivers.</summary>
    private void Learn()
    {
        foreach (IMessageReceiver receiver in MessagesSender.Receivers)
        {
            switch (receiver)
            {
                case ChatMessageReceiver chat:
                    _knownChats[chat.ContactGuid] = chat.ChatViewModel;
                    break;
                case HistoryMessageReceiver history:
                    _knownContacts[history.ContactGuid] = history.Contact;
                    break;
            }
        }
    }

    private IReadOnlyList<IMessageReceiver> ReceiversOfType(MessageReceiverContactType contactType) =>
        MessagesSender.GetReceivers(x => x.ContactType == contactType);

    private static IReadOnlyList<IMessageReceiver> ChatsOnly(IReadOnlyList<IMessageReceiver> receivers) =>
        receivers.Where(x => x is ChatMessageReceiver).ToList();

    /// <summary>
    /// All receivers of the contact, plus its remembered chat and history; the selected contact's
    /// receivers when the contact is unknown.
    /// </summary>
    private IReadOnlyList<IMessageReceiver> ReceiversOfContact(Guid contactGuid)
    {
        Learn();
        List<IMessageReceiver> receivers = MessagesSender.GetReceivers(x => x.ContactGuid == contactGuid).ToList();

        if (!receivers.Any(x => x is ChatMessageReceiver) && _knownChats.TryGetValue(contactGuid, out ChatViewModel? chat))
        {
            receivers.Add(new ChatMessageReceiver(chat, MessageReceiverContactType.Current));
        }

        if (!receivers.Any(x => x is HistoryMessageReceiver) && _knownContacts.TryGetValue(contactGuid, out IContact? contact))
        {
            receivers.Add(new HistoryMessageReceiver(contact, MessageReceiverContactType.Current));
        }

        return receivers.Count > 0 ? receivers : ReceiversOfType(MessageReceiverContactType.Current);
    }

    /// <summary>The receivers of the task contact that owns the launch, else the selected contact's.</summary>
    private IReadOnlyList<IMessageReceiver> ReceiversOfLaunch(Guid launchId, out IContact? contact)
    {
        contact = FindContactOfLaunch(launchId);
        return contact is null ? ReceiversOfType(MessageReceiverContactType.Current) : ReceiversOfContact(contact.Guid);
    }

    /// <summary>The receivers of the task contact with that name, else the selected contact's.</summary>
    private IReadOnlyList<IMessageReceiver> ReceiversOfTaskNamed(string displayName)
    {
        Learn();
        IContact? contact = _knownContacts.Values
            .OfType<ITaskContact>()
            .FirstOrDefault(x => string.Equals(x.DisplayStyle?.DisplayName, displayName, StringComparison.Ordinal));

        return contact is null ? ReceiversOfType(MessageReceiverContactType.Current) : ReceiversOfContact(contact.Guid);
    }

    private IContact? FindContactOfLaunch(Guid launchId)
    {
        if (launchId == ReservedGuids.NoLaunchGuidForMessage)
        {
            return null;
        }

        Learn();
        foreach (ITaskContact contact in _knownContacts.Values.OfType<ITaskContact>())
        {
            try
            {
                if (contact.Launches?.ToArray().Any(x => x?.Guid == launchId) == true)
                {
                    return contact;
                }
            }
            catch (Exception exception) when (exception is InvalidOperationException or ArgumentException)
            {
                // The launches changed while being read; the next contact is tried.
            }
        }

        return null;
    }

    #endregion
}
