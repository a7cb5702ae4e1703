using System.Drawing;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

namespace Desktop.Core.Mouse;

/// <summary>Moves the pointer with the XTEST extension, as if the user moved the mouse.</summary>
[SupportedOSPlatform("linux")]
public sealed class X11MouseEmulator : IMouseEmulator, IDisposable
{
    private readonly Lock _gate = new();
    private SafeDisplayHandle? _display;
    private bool _disposed;

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException">No X display, or it lacks the XTEST extension.</exception>
    public void MoveCursorTo(Point location)
    {
        lock (_gate)
        {
            var display = GetDisplay();

            // Screen -1 is the screen the pointer is on.
            XTst.XTestFakeMotionEvent(display, -1, location.X, location.Y, 0);
            XLib.XFlush(display);
        }
    }

    /// <summary>Closes the display connection.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _display?.Dispose();
            _display = null;
        }
    }

    /// <summary>The connection, opened on first use and kept.</summary>
    private SafeDisplayHandle GetDisplay()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_display is not null)
            return _display;

        var display = XLib.XOpenDisplay();
        if (XTst.XTestQueryExtension(display, out _, out _, out _, out _) == 0)
        {
            display.Dispose();
            throw new InvalidOperationException("The X server has no XTEST extension.");
        }

        return _display = display;
    }
}
