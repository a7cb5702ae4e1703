using System.Collections.ObjectModel;
using System.Globalization;
using Runner.Core.Localization;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.ViewModels.Messages;

namespace Runner.Core.Services;

/// <summary>
/// Builds the chat's own messages, which are never stored: a date separator before the first
/// conversation message of each day, and the placeholder of an empty history. Chat-only notices
/// get no separator.
/// </summary>
public class SystemMessagesService : ISystemMessagesService
{
    /// <summary>
    /// True when a new conversation message (<paramref name="condition"/>) is about to be added and
    /// the last conversation message in the chat is not from today, so today's separator goes first.
    /// </summary>
    public bool CheckAddingMessageWithSystemDateToChat(bool condition, ObservableCollection<MessageViewModel> chatMessages)
    {
        if (!condition)
        {
            return false;
        }

        MessageViewModel? lastConversation = chatMessages.LastOrDefault(x => x.IsConversation);
        return lastConversation is null || lastConversation.DateTime.Date != DateTime.Now.Date;
    }

    /// <summary>
    /// True when the chat starts with the empty-history placeholder, which must go once a
    /// conversation message arrives.
    /// </summary>
    public bool CheckEmptyHistoryMessage(int messagesInChat, IMessage firstChatMessage)
    {
        return messagesInChat > 0 && firstChatMessage is { Type: MessageType.EmptyHistory };
    }

    public IMessage GetEmptyHistoryDefaultMessage()
    {
        return new Message
        {
            Text = Resources.ChatViewModel_EmptyHistory,
            SenderType = MessageSenderType.Runner,
            Type = MessageType.EmptyHistory
        };
    }

    /// <summary>The separator of the given day, its text the long date of the current culture.</summary>
    public IMessage GetSystemMessageWithDate(DateTime date)
    {
        return new Message
        {
            Text = date.Date.ToString("D", CultureInfo.CurrentCulture),
            SenderType = MessageSenderType.System,
            Type = MessageType.SystemDate,
            DateTime = date.Date
        };
    }

    /// <summary>
    /// The separators missing before conversation messages that start a new day. Each index is the
    /// position the separator takes when the pairs are inserted in list order, earlier ones first.
    /// </summary>
    public List<(IMessage, int)> GetNewSystemMessages(ObservableCollection<MessageViewModel> chatMessages)
    {
        var result = new List<(IMessage, int)>();
        DateTime? lastDate = null;

        for (int index = 0; index < chatMessages.Count; index++)
        {
            MessageViewModel message = chatMessages[index];
            if (message.Type == MessageType.SystemDate)
            {
                lastDate = message.DateTime.Date;
                continue;
            }

            if (!message.IsConversation)
            {
                continue;
            }

            DateTime date = message.DateTime.Date;
            if (lastDate != date)
            {
                result.Add((GetSystemMessageWithDate(date), index + result.Count));
            }

            lastDate = date;
        }

        return result;
    }
}
