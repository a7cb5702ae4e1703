namespace Studio.Notifications;

/// <summary>
/// Where the Studio's notifications are sent; it hands them to the registered handlers.
/// </summary>
public interface IStudioNotificationManager
{
    /// <summary>
    /// Sends the notification to the handlers. The result gives true once the handlers that
    /// accept it are done, or false when none accepts it. The work starts on subscription.
    /// </summary>
    IObservable<bool> Notify(IStudioNotification notification);
}
