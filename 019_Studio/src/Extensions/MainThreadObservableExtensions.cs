using System.Reactive.Linq;
using ReactiveUI;

namespace Studio.Extensions;

internal static class MainThreadObservableExtensions
{
    /// <summary>
    /// Subscribes to the source and runs onNext on the UI thread (RxApp.MainThreadScheduler),
    /// whatever thread the source produces its values on. Disposing the result ends the
    /// subscription.
    /// </summary>
    internal static IDisposable SubscribeInMainThread<T>(this IObservable<T> source, Action<T> onNext)
        => source.ObserveOn(RxApp.MainThreadScheduler).Subscribe(onNext);
}
