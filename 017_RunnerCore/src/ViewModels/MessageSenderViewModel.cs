using Runner.Core.Models.Messages.MessagesManagement;

namespace Runner.Core.ViewModels;

/// <summary>
/// Who a message typed into a chat is from: the name shown and the kind of sender.
/// </summary>
public class MessageSenderViewModel : ViewModelBase
{
    /// <summary>The alias of the user's own messages; the chat view hides the sender label for it.</summary>
    public const string SelfUserAlias = "User";

    public MessageSenderViewModel(string? alias, MessageSenderType senderType)
    {
        Alias = alias;
        SenderType = senderType;
    }

    public string? Alias { get; }

    public MessageSenderType SenderType { get; }

    /// <summary>The user at the keyboard.</summary>
    public static MessageSenderViewModel CreateSelfUser() => new(SelfUserAlias, MessageSenderType.User);
}
