using System.Reactive.Linq;

namespace Studio.Notifications;

/// <inheritdoc cref="IStudioNotificationHandlerContainer"/>
public sealed class StudioNotificationHandlerContainer : IStudioNotificationHandlerContainer
{
    private readonly List<IStudioNotificationHandler> _handlers = new();
    private readonly object _sync = new();

    /// <inheritdoc/>
    public void AddHandler(IStudioNotificationHandler handler)
    {
        ArgumentNullException.ThrowIfNull(handler);

        lock (_sync)
        {
            _handlers.Add(handler);
        }
    }

    /// <inheritdoc/>
    public IObservable<bool> Handle(IStudioNotification notification)
    {
        ArgumentNullException.ThrowIfNull(notification);

        return Observable.Defer(() =>
        {
            IStudioNotificationHandler[] accepting;

            // The handlers are chosen when the result is subscribed; a handler added later does
            // not see this notification.
            lock (_sync)
            {
                accepting = _handlers.Where(handler => handler.CanHandle(notification)).ToArray();
            }

            if (accepting.Length == 0)
            {
                return Observable.Return(false);
            }

            return accepting
                   .Select(handler => handler.Handle(notification))
                   .Concat()
                   .LastOrDefaultAsync()
                   .Select(_ => true);
        });
    }
}
