using System.Reactive.Linq;
using Splat;

namespace Studio.Notifications;

/// <inheritdoc cref="IStudioNotificationManager"/>
public sealed class StudioNotificationManager : IStudioNotificationManager
{
    private readonly IStudioNotificationHandlerContainer? _handlers;

    /// <summary>
    /// Creates a manager that hands notifications to the
    /// <see cref="IStudioNotificationHandlerContainer"/> registered in Splat, looked up at each
    /// notification.
    /// </summary>
    public StudioNotificationManager()
    {
    }

    /// <summary>
    /// Creates a manager that hands notifications to the container given.
    /// </summary>
    public StudioNotificationManager(IStudioNotificationHandlerContainer handlers)
    {
        ArgumentNullException.ThrowIfNull(handlers);
        _handlers = handlers;
    }

    /// <inheritdoc/>
    public IObservable<bool> Notify(IStudioNotification notification)
    {
        ArgumentNullException.ThrowIfNull(notification);

        return Observable.Defer(() =>
        {
            var handlers = _handlers ?? Locator.Current.GetService<IStudioNotificationHandlerContainer>();

            // Without a container nobody can deal with the notification.
            return handlers is null
                ? Observable.Return(false)
                : handlers.Handle(notification);
        });
    }
}
