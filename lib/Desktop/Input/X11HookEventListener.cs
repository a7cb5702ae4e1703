using System.Collections.Immutable;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.Versioning;
using Activities.Desktop.Core;

namespace Desktop.Core.Input;

/// <summary>
/// Global keyboard and mouse hooks over the X RECORD extension. One hook is shared by all
/// subscriptions of the four streams: it starts with the first subscription and stops when the last
/// one ends. Events are pushed from the hook's background thread.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class X11HookEventListener : IHookEventListener, IDisposable
{
    private readonly Lock _gate = new();
    private ImmutableList<IObserver<RecordedEvent>> _observers = [];
    private XRecordSession? _session;
    private bool _disposed;

    /// <summary>Creates the listener; nothing is hooked until something subscribes.</summary>
    public X11HookEventListener()
    {
        var events = Observable.Create<RecordedEvent>(Subscribe);

        KeyboardKeyDown = events
            .Where(e => e.Type == XRecordSession.KeyPress)
            .Select(e => (IKeyboardEvent)new KeyboardEvent(e.KeySym));

        KeyboardKeyUp = events
            .Where(e => e.Type == XRecordSession.KeyRelease)
            .Select(e => (IKeyboardEvent)new KeyboardEvent(e.KeySym));

        // Buttons 4 to 7 are the wheel; they are not clicks.
        MouseDown = events
            .Where(e => e.Type == XRecordSession.ButtonPress && e.Detail is >= 1 and <= 3)
            .Select(e => (IMouseClickEvent)new MouseClickEvent(
                e.Detail switch
                {
                    1 => MouseClickType.LeftClick,
                    2 => MouseClickType.MiddleClick,
                    _ => MouseClickType.RightClick,
                },
                new Point(e.RootX, e.RootY)));

        MouseMove = events
            .Where(e => e.Type == XRecordSession.MotionNotify)
            .Select(e => (IMouseMoveEvent)new MouseMoveEvent(new Point(e.RootX, e.RootY)));
    }

    /// <inheritdoc />
    public IObservable<IKeyboardEvent> KeyboardKeyDown { get; }

    /// <inheritdoc />
    public IObservable<IKeyboardEvent> KeyboardKeyUp { get; }

    /// <inheritdoc />
    public IObservable<IMouseClickEvent> MouseDown { get; }

    /// <inheritdoc />
    public IObservable<IMouseMoveEvent> MouseMove { get; }

    /// <summary>Stops the hook and completes every subscription.</summary>
    public void Dispose()
    {
        ImmutableList<IObserver<RecordedEvent>> observers;
        XRecordSession? session;
        lock (_gate)
        {
            if (_disposed)
                return;

            _disposed = true;
            observers = _observers;
            _observers = [];
            session = _session;
            _session = null;
        }

        session?.Dispose();
        foreach (var observer in observers)
            observer.OnCompleted();
    }

    private IDisposable Subscribe(IObserver<RecordedEvent> observer)
    {
        Exception? error = null;
        lock (_gate)
        {
            if (_disposed)
            {
                error = new ObjectDisposedException(nameof(X11HookEventListener));
            }
            else if (_session is null)
            {
                try
                {
                    _session = XRecordSession.Start(Publish);
                }
                catch (Exception ex)
                {
                    // Only this subscription fails; a later one tries to start the hook again.
                    error = ex;
                }
            }

            if (error is null)
                _observers = _observers.Add(observer);
        }

        if (error is not null)
        {
            observer.OnError(error);
            return Disposable.Empty;
        }

        return Disposable.Create(() => Unsubscribe(observer));
    }

    private void Unsubscribe(IObserver<RecordedEvent> observer)
    {
        XRecordSession? session = null;
        lock (_gate)
        {
            var count = _observers.Count;
            _observers = _observers.Remove(observer);
            if (_observers.Count != count && _observers.IsEmpty)
            {
                session = _session;
                _session = null;
            }
        }

        // Outside the lock: stopping waits for the hook's thread.
        session?.Dispose();
    }

    private void Publish(RecordedEvent recordedEvent)
    {
        foreach (var observer in Volatile.Read(ref _observers))
        {
            try
            {
                observer.OnNext(recordedEvent);
            }
            catch
            {
                // A failing observer must neither keep the others from the event nor unwind into
                // libXtst. Rx detaches an observer that throws.
            }
        }
    }
}
