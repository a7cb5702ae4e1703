using System.Reactive;

namespace Studio.Notifications;

/// <summary>
/// Deals with one kind of <see cref="IStudioNotification"/>. Handlers are added to the
/// <see cref="IStudioNotificationHandlerContainer"/>.
/// </summary>
public interface IStudioNotificationHandler
{
    /// <summary>
    /// Whether this handler deals with the notification given.
    /// </summary>
    bool CanHandle(IStudioNotification notification);

    /// <summary>
    /// Deals with the notification, which <see cref="CanHandle"/> accepted. The work starts on
    /// subscription, and the result completes when it is done (when the user has closed the
    /// message, say).
    /// </summary>
    IObservable<Unit> Handle(IStudioNotification notification);
}
