namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// Where the messages sender delivers messages: a contact's chat or its history. Two receivers
/// are equal when they have the same target and kind, so a receiver made anew can remove one
/// registered before.
/// </summary>
public interface IMessageReceiver
{
    /// <summary>Why the receiver is registered.</summary>
    MessageReceiverContactType ContactType { get; }

    /// <summary>The contact whose chat or history this is.</summary>
    Guid ContactGuid { get; }

    /// <summary>
    /// What the messages end up in (the chat, or the contact's history); receivers of different
    /// kinds with the same target get each message once.
    /// </summary>
    object Target { get; }

    /// <summary>
    /// Delivers the message. The delivery is queued before the method returns, so messages given
    /// one after another arrive in that order.
    /// </summary>
    Task ReceiveAsync(IMessage message);
}
