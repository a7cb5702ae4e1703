using Runner.Core.Contacts;
using Runner.Core.Services;

namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// Delivers messages to a contact's stored history.
/// </summary>
public sealed class HistoryMessageReceiver : IMessageReceiver, IEquatable<HistoryMessageReceiver>
{
    private readonly IHistoryService _historyService;

    public HistoryMessageReceiver(IContact contact, MessageReceiverContactType contactType)
    {
        Contact = contact ?? throw new ArgumentNullException(nameof(contact));
        ContactType = contactType;
        _historyService = MessagesManager.GetHistoryService();
    }

    public IContact Contact { get; }

    public MessageReceiverContactType ContactType { get; }

    public Guid ContactGuid => Contact.Guid;

    /// <summary>The contact's id: every history receiver of one contact writes to the same history.</summary>
    public object Target => Contact.Guid;

    public Task ReceiveAsync(IMessage message) => _historyService.WriteMessage(Contact, message);

    public bool Equals(HistoryMessageReceiver? other) =>
        other is not null && Contact.Guid == other.Contact.Guid && ContactType == other.ContactType;

    public override bool Equals(object? obj) => Equals(obj as HistoryMessageReceiver);

    public override int GetHashCode() => HashCode.Combine(Contact.Guid, ContactType);
}
