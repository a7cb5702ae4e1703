namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// Why a receiver is registered with the messages sender; messages can be addressed to all
/// receivers of one kind.
/// </summary>
public enum MessageReceiverContactType
{
    /// <summary>The chat and history of the selected contact; replaced on every selection.</summary>
    Current,

    /// <summary>A custom contact's chat and history, registered for as long as the contact is listed.</summary>
    CustomContact,

    /// <summary>Where a custom contact's output goes while it executes one user message.</summary>
    CustomExecuting,

    /// <summary>A contact just added to the list, registered only while its hello messages are sent.</summary>
    JustAdded,

    /// <summary>A task impact contact's chat and history, registered for as long as the contact is listed.</summary>
    TaskImpact
}
