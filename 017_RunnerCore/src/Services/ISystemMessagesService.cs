/*
 * Declares checks and factories for system messages in a chat, such as a date message and an
 * empty-history default. GetNewSystemMessages returns each new message paired with an int.
 */
using Runner.Core.Models.Messages;
using Runner.Core.ViewModels.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Runner.Core.Services
{
  public interface ISystemMessagesService
  {
    bool CheckAddingMessageWithSystemDateToChat(bool condition, ObservableCollection<MessageViewModel> chatMessages);

    bool CheckEmptyHistoryMessage(int messagesInChat, IMessage firstChatMessage);

    IMessage GetEmptyHistoryDefaultMessage();

    IMessage GetSystemMessageWithDate(DateTime date);

    List<(IMessage, int)> GetNewSystemMessages(ObservableCollection<MessageViewModel> chatMessages);
  }
}
