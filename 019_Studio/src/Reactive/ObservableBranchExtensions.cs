using System.Reactive.Linq;

namespace Studio.Reactive;

internal static class ObservableBranchExtensions
{
    /// <summary>
    /// For each value of the source, switches to the observable that whenTrue or whenFalse makes
    /// for it, chosen by predicate. Only the observable of the latest value is subscribed: the
    /// previous one is disposed when a new value arrives. The result completes when the source
    /// and the current branch have completed.
    /// </summary>
    /// <example>
    /// <code>
    /// isRecording.Branch(on => on, _ => hideWindow, _ => Observable.Never&lt;Unit&gt;())
    /// </code>
    /// keeps hideWindow subscribed while isRecording is true and disposes it when it turns false.
    /// </example>
    internal static IObservable<TResult> Branch<TSource, TResult>(
        this IObservable<TSource> source,
        Func<TSource, bool> predicate,
        Func<TSource, IObservable<TResult>> whenTrue,
        Func<TSource, IObservable<TResult>> whenFalse)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(predicate);
        ArgumentNullException.ThrowIfNull(whenTrue);
        ArgumentNullException.ThrowIfNull(whenFalse);

        return source
               .Select(value => predicate(value) ? whenTrue(value) : whenFalse(value))
               .Switch();
    }
}
