namespace Studio.Notifications;

/// <summary>
/// The handlers of the Studio's notifications.
/// </summary>
public interface IStudioNotificationHandlerContainer
{
    /// <summary>
    /// Adds a handler. Handlers are asked in the order they were added.
    /// </summary>
    void AddHandler(IStudioNotificationHandler handler);

    /// <summary>
    /// Passes the notification to every handler that accepts it, one after the other, in the
    /// order they were added. The result gives true once they are all done, or false at once
    /// when no handler accepts it. The work starts on subscription.
    /// </summary>
    IObservable<bool> Handle(IStudioNotification notification);
}
