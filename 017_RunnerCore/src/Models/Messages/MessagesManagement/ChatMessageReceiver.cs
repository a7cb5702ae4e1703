using Runner.Core.ViewModels;

namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// Delivers messages to a chat, which shows them.
/// </summary>
public sealed class ChatMessageReceiver : IMessageReceiver, IEquatable<ChatMessageReceiver>
{
    public ChatMessageReceiver(ChatViewModel chatViewModel, MessageReceiverContactType contactType)
    {
        ChatViewModel = chatViewModel ?? throw new ArgumentNullException(nameof(chatViewModel));
        ContactType = contactType;
    }

    public ChatViewModel ChatViewModel { get; }

    public MessageReceiverContactType ContactType { get; }

    public Guid ContactGuid => ChatViewModel.ContactGuid;

    public object Target => ChatViewModel;

    public Task ReceiveAsync(IMessage message) => ChatViewModel.AddMessageAsync(message);

    public bool Equals(ChatMessageReceiver? other) =>
        other is not null && ReferenceEquals(ChatViewModel, other.ChatViewModel) && ContactType == other.ContactType;

    public override bool Equals(object? obj) => Equals(obj as ChatMessageReceiver);

    public override int GetHashCode() => HashCode.Combine(ChatViewModel, ContactType);
}
