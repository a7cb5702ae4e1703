using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

namespace Desktop.Core.Input;

/// <summary>One device event that the RECORD extension intercepted.</summary>
/// <param name="Type">The X event type (<see cref="XRecordSession.KeyPress"/> to <see cref="XRecordSession.MotionNotify"/>).</param>
/// <param name="Detail">The keycode or the button.</param>
/// <param name="RootX">The pointer's x in root window coordinates.</param>
/// <param name="RootY">The pointer's y in root window coordinates.</param>
/// <param name="KeySym">The keysym of a key event, otherwise 0.</param>
internal readonly record struct RecordedEvent(int Type, byte Detail, short RootX, short RootY, uint KeySym);

/// <summary>
/// One running RECORD context that intercepts the device events of all clients. It uses two
/// connections, as RECORD requires: the control one creates, disables and frees the context, and the
/// data one is blocked in <c>XRecordEnableContext</c> on a background thread that hands each event
/// to the callback.
/// </summary>
[SupportedOSPlatform("linux")]
internal sealed unsafe class XRecordSession : IDisposable
{
    public const int KeyPress = 2;
    public const int KeyRelease = 3;
    public const int ButtonPress = 4;
    public const int ButtonRelease = 5;
    public const int MotionNotify = 6;

    /// <summary>The size of a core X event (xEvent) on the wire.</summary>
    private const int EventSize = 32;

    private readonly SafeDisplayHandle _control;
    private readonly SafeDisplayHandle _data;
    private readonly nuint _context;
    private readonly Action<RecordedEvent> _onEvent;
    private readonly Thread _thread;

    /// <summary>Guards the control connection and the two flags below.</summary>
    private readonly Lock _gate = new();
    private bool _stopRequested;
    private bool _closed;

    private XRecordSession(SafeDisplayHandle control, SafeDisplayHandle data, nuint context,
        Action<RecordedEvent> onEvent)
    {
        _control = control;
        _data = data;
        _context = context;
        _onEvent = onEvent;
        _thread = new Thread(Run) { IsBackground = true, Name = "X11 input hook" };
    }

    /// <summary>Creates a context and starts intercepting.</summary>
    /// <param name="onEvent">Called on the background thread for each event.</param>
    /// <exception cref="InvalidOperationException">No X display, or it lacks the RECORD extension.</exception>
    public static XRecordSession Start(Action<RecordedEvent> onEvent)
    {
        var control = XLib.XOpenDisplay();
        SafeDisplayHandle? data = null;
        try
        {
            data = XLib.XOpenDisplay();
            if (XTst.XRecordQueryVersion(control, out _, out _) == 0)
                throw new InvalidOperationException("The X server has no RECORD extension.");

            var range = XTst.XRecordAllocRange();
            if (range == null)
                throw new InvalidOperationException("XRecordAllocRange failed.");

            nuint context;
            try
            {
                range->device_events_first = KeyPress;
                range->device_events_last = MotionNotify;
                var clients = XTst.XRecordAllClients;
                context = XTst.XRecordCreateContext(control, 0, &clients, 1, &range, 1);
            }
            finally
            {
                XLib.XFree((nint)range);
            }

            if (context == 0)
                throw new InvalidOperationException("XRecordCreateContext failed.");

            // The context must exist on the server before the data connection enables it.
            XLib.XSync(control, 0);

            var session = new XRecordSession(control, data, context, onEvent);
            session._thread.Start();
            return session;
        }
        catch
        {
            data?.Dispose();
            control.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Disables the context. The background thread then returns from <c>XRecordEnableContext</c>,
    /// frees the context and closes both connections. Waits for that unless called from the
    /// background thread itself (an observer that unsubscribes while handling an event).
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_stopRequested || _closed)
                return;

            _stopRequested = true;
            XTst.XRecordDisableContext(_control, _context);
            XLib.XSync(_control, 0);
        }

        if (Thread.CurrentThread != _thread)
            _thread.Join(TimeSpan.FromSeconds(5));
    }

    private void Run()
    {
        var self = GCHandle.Alloc(this);
        try
        {
            // Blocks until the context is disabled.
            XTst.XRecordEnableContext(_data, _context, &OnIntercept, GCHandle.ToIntPtr(self));
        }
        finally
        {
            lock (_gate)
            {
                _closed = true;
                XTst.XRecordFreeContext(_control, _context);
            }

            self.Free();
            _data.Dispose();
            _control.Dispose();
        }
    }

    [UnmanagedCallersOnly]
    private static void OnIntercept(nint closure, XRecordInterceptData* data)
    {
        try
        {
            if (data->category == XTst.XRecordFromServer && data->data_len * 4 >= EventSize)
            {
                var session = (XRecordSession)GCHandle.FromIntPtr(closure).Target!;
                session.Handle(new ReadOnlySpan<byte>(data->data, EventSize));
            }
        }
        catch
        {
            // An exception must not unwind into libXtst.
        }
        finally
        {
            XTst.XRecordFreeData(data);
        }
    }

    /// <summary>Parses a core event (xEvent): type, detail, and root x/y at offsets 20 and 22.</summary>
    private void Handle(ReadOnlySpan<byte> xEvent)
    {
        // The top bit of the type marks events that came from SendEvent.
        var type = xEvent[0] & 0x7f;
        if (type is < KeyPress or > MotionNotify)
            return;

        var detail = xEvent[1];
        // The data comes in this client's (the machine's) byte order.
        var rootX = MemoryMarshal.Read<short>(xEvent[20..]);
        var rootY = MemoryMarshal.Read<short>(xEvent[22..]);

        uint keySym = 0;
        lock (_gate)
        {
            if (_stopRequested || _closed)
                return;

            if (type is KeyPress or KeyRelease)
                keySym = (uint)XLib.XkbKeycodeToKeysym(_control, detail, 0, 0);
        }

        _onEvent(new RecordedEvent(type, detail, rootX, rootY, keySym));
    }
}
