// Stand-in for the ReactiveMarbles.ObservableEvents package (not served by any registry): own code, written
// from its callers. It has only the event they use, Window.Closed.
using System.Reactive.Linq;
using Avalonia.Controls;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>Events of Avalonia objects as observables: <c>window.Events().Closed</c>.</summary>
public static class ObservableGeneratorExtensions
{
    /// <summary>The events of <paramref name="item"/> as observables.</summary>
    public static WindowEvents Events(this Window item) => new(item);
}

/// <summary>The events of a <see cref="Window"/> as observables.</summary>
public class WindowEvents(Window item)
{
    /// <summary>Emits each time the window has closed.</summary>
    public IObservable<EventArgs> Closed =>
        Observable.FromEventPattern<EventHandler, EventArgs>(h => item.Closed += h, h => item.Closed -= h)
            .Select(pattern => pattern.EventArgs);
}
