using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Runner.Core.Models.Messages;
using Runner.Core.Services;
using Runner.Core.ViewModels.Messages;
using Splat;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.ViewModels;

/// <summary>
/// The chat of one contact: its messages in time order with a date separator before each day's
/// first conversation message, or the empty-history placeholder while there is no conversation.
/// Messages arrive from any thread; the collection is changed on the main thread only, in the
/// order the messages were given. A message already shown (same id) is not shown twice.
/// </summary>
public partial class ChatViewModel : ViewModelBase
{
    private readonly ISystemMessagesService _systemMessagesService;
    private readonly HashSet<Guid> _shownIds = new();

    public ChatViewModel(Guid contactGuid, ReactiveCommand<Unit, Unit> loadPartialHistory)
    {
        ContactGuid = contactGuid;
        LoadPartialHistoryCommand = loadPartialHistory;
        _systemMessagesService = Locator.Current.GetService<ISystemMessagesService>() ?? new SystemMessagesService();
    }

    public Guid ContactGuid { get; }

    /// <summary>Loads the next older portion of the history into this chat.</summary>
    public ReactiveCommand<Unit, Unit> LoadPartialHistoryCommand { get; }

    public ObservableCollection<MessageViewModel> Messages { get; } = new();

    /// <summary>Set once the first history portion has been loaded; cleared with the history.</summary>
    [Reactive]
    public partial bool IsInitialized { get; set; }

    /// <summary>Whether the chat shows the command hint among its first service messages.</summary>
    [Reactive]
    public partial bool IsCmdAvailable { get; set; }

    /// <summary>Whether older history than the messages shown is left to load.</summary>
    [Reactive]
    public partial bool CanLoadMoreHistory { get; set; }

    /// <summary>Time of the oldest conversation message shown, or null when there is none.</summary>
    public DateTime? OldestMessageDate =>
        Messages.Where(x => x.IsConversation).Select(x => (DateTime?)x.DateTime).FirstOrDefault();

    /// <summary>Shows a text typed into this chat by the given sender; it is not stored.</summary>
    public Task AddMessage(string text, MessageSenderViewModel sender)
    {
        ArgumentNullException.ThrowIfNull(sender);

        return AddMessageAsync(new Message
        {
            Text = text ?? string.Empty,
            SenderType = sender.SenderType,
            SenderAlias = sender.Alias
        });
    }

    /// <summary>
    /// Adds a new message at the end. A conversation message replaces the empty-history
    /// placeholder and gets today's separator first when the chat has none yet.
    /// </summary>
    public Task AddMessageAsync(IMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        return OnMainThread(() => Append(message));
    }

    /// <summary>
    /// Merges an older history portion into the chat: each message not shown yet goes to its place
    /// by time, separators are brought up to date, and the placeholder is shown when the chat has no
    /// conversation at all. Marks the chat initialized.
    /// </summary>
    public Task AddHistoryMessagesAsync(IReadOnlyList<IMessage> messages)
    {
        ArgumentNullException.ThrowIfNull(messages);
        return OnMainThread(() => Merge(messages));
    }

    /// <summary>Empties the chat and marks it not initialized, so the next load starts afresh.</summary>
    public Task ClearAsync()
    {
        return OnMainThread(() =>
        {
            Messages.Clear();
            _shownIds.Clear();
            IsInitialized = false;
            CanLoadMoreHistory = false;
        });
    }

    private void Append(IMessage message)
    {
        if (!_shownIds.Add(message.Id))
        {
            return;
        }

        var viewModel = new MessageViewModel(message);
        if (viewModel.IsConversation)
        {
            RemoveEmptyHistoryPlaceholder();

            if (_systemMessagesService.CheckAddingMessageWithSystemDateToChat(true, Messages))
            {
                Messages.Add(new MessageViewModel(_systemMessagesService.GetSystemMessageWithDate(message.DateTime)));
            }
        }

        Messages.Add(viewModel);
    }

    private void Merge(IReadOnlyList<IMessage> messages)
    {
        List<IMessage> fresh = messages
            .Where(x => x is not null && !_shownIds.Contains(x.Id))
            .OrderBy(x => x.DateTime)
            .ToList();

        if (fresh.Count > 0)
        {
            // Separators are rebuilt below for the merged list.
            for (int index = Messages.Count - 1; index >= 0; index--)
            {
                if (Messages[index].Type == MessageType.SystemDate)
                {
                    Messages.RemoveAt(index);
                }
            }

            foreach (IMessage message in fresh)
            {
                _shownIds.Add(message.Id);

                int insertIndex = 0;
                while (insertIndex < Messages.Count &&
                       (Messages[insertIndex].Type == MessageType.EmptyHistory ||
                        Messages[insertIndex].DateTime <= message.DateTime))
                {
                    insertIndex++;
                }

                Messages.Insert(insertIndex, new MessageViewModel(message));
            }
        }

        if (Messages.Any(x => x.IsConversation))
        {
            RemoveEmptyHistoryPlaceholder();
            foreach ((IMessage separator, int index) in _systemMessagesService.GetNewSystemMessages(Messages))
            {
                Messages.Insert(index, new MessageViewModel(separator));
            }
        }
        else if (!Messages.Any(x => x.Type == MessageType.EmptyHistory))
        {
            Messages.Insert(0, new MessageViewModel(_systemMessagesService.GetEmptyHistoryDefaultMessage()));
        }

        IsInitialized = true;
    }

    private void RemoveEmptyHistoryPlaceholder()
    {
        if (_systemMessagesService.CheckEmptyHistoryMessage(Messages.Count, Messages.FirstOrDefault()?.Message!))
        {
            Messages.RemoveAt(0);
        }
    }
}
