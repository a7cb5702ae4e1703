namespace Studio.Notifications;

/// <summary>
/// Something the Studio is told while it runs (by the Master server, say) and that one of the
/// registered <see cref="IStudioNotificationHandler"/>s deals with.
/// </summary>
public interface IStudioNotification
{
    /// <summary>
    /// The text of the notification, as it can be shown to the user.
    /// </summary>
    string Message { get; }
}
