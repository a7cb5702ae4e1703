namespace Evvivio.Common
{
    /// <summary>Passes events between parts of a program that don't know each other, by the event's type.</summary>
    public interface IEventService
    {
        /// <summary>Hands <paramref name="event"/> to the current subscribers of <typeparamref name="TEvent"/>, on the caller's thread.</summary>
        void Publish<TEvent>(TEvent @event);

        /// <summary>The events published as <typeparamref name="TEvent"/> from the subscription on (none are replayed).</summary>
        IObservable<TEvent> GetEvent<TEvent>();
    }

    /// <summary>
    /// Thread-safe in-memory <see cref="IEventService"/>. A subscriber that throws stops the publication to the ones after it
    /// and the exception reaches the publisher.
    /// </summary>
    public class EventService : IEventService
    {
        private readonly Dictionary<Type, List<object>> _observers = new();

        public void Publish<TEvent>(TEvent @event)
        {
            IObserver<TEvent>[] observers;
            lock (_observers)
            {
                observers = _observers.TryGetValue(typeof(TEvent), out var list) ? list.Cast<IObserver<TEvent>>().ToArray() : [];
            }

            foreach (var observer in observers)
            {
                observer.OnNext(@event);
            }
        }

        public IObservable<TEvent> GetEvent<TEvent>() => new Events<TEvent>(this);

        private sealed class Events<TEvent>(EventService service) : IObservable<TEvent>
        {
            public IDisposable Subscribe(IObserver<TEvent> observer)
            {
                ArgumentNullException.ThrowIfNull(observer);
                lock (service._observers)
                {
                    if (!service._observers.TryGetValue(typeof(TEvent), out var list))
                    {
                        service._observers[typeof(TEvent)] = list = new List<object>();
                    }

                    list.Add(observer);
                }

                return new Subscription(() =>
                {
                    lock (service._observers)
                    {
                        service._observers[typeof(TEvent)].Remove(observer);
                    }
                });
            }
        }

        private sealed class Subscription(Action unsubscribe) : IDisposable
        {
            private Action? _unsubscribe = unsubscribe;

            public void Dispose() => Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }
}
