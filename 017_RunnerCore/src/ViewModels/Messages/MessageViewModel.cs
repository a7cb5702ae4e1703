using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;

namespace Runner.Core.ViewModels.Messages;

/// <summary>
/// One message as the chat shows it. The message itself does not change once shown.
/// </summary>
public class MessageViewModel : ViewModelBase
{
    public MessageViewModel(IMessage message)
    {
        Message = message ?? throw new ArgumentNullException(nameof(message));
    }

    public IMessage Message { get; }

    public Guid Id => Message.Id;

    public string TextMessage => Message.Text;

    public MessageSenderType SenderType => Message.SenderType;

    public string? SenderAlias => Message.SenderAlias;

    public DateTime DateTime => Message.DateTime;

    public MessageType Type => Message.Type;

    public Guid LaunchId => Message.LaunchId;

    public IReadOnlyList<MessageHyperlink> Hyperlinks => Message.Hyperlinks;

    /// <summary>True for chat decorations: date separators and the empty-history placeholder.</summary>
    public bool IsSystem => Message.Type is MessageType.SystemDate or MessageType.EmptyHistory;

    /// <summary>True for conversation messages: neither a decoration nor a chat-only message.</summary>
    public bool IsConversation => Message.Type.IsConversation();
}
