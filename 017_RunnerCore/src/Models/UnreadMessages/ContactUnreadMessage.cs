namespace Runner.Core.Models.UnreadMessages;

/// <summary>
/// The unread messages of one contact, as saved in the unread-messages file.
/// </summary>
public class ContactUnreadMessage
{
    public Guid ContactGuid { get; set; }

    /// <summary>Ids of the messages not read yet; the count is the contact's unread counter.</summary>
    public List<Guid> UnreadMessageIds { get; set; } = new();
}
