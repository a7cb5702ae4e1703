using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using EVVIVIO.X11.SafeHandles;

namespace EVVIVIO.X11;

/// <summary>Reads the EWMH and ICCCM properties and the geometry of X windows.</summary>
[SupportedOSPlatform("linux")]
public static class WindowExtensions
{
    /// <summary>
    /// The managed top-level windows from the root window's <c>_NET_CLIENT_LIST_STACKING</c>,
    /// topmost first. Empty when the window manager does not set the property.
    /// </summary>
    public static IEnumerable<Window> GetClientListStacking(this Window root, SafeDisplayHandle display)
    {
        // EWMH lists the windows from the bottom of the stack to the top.
        var ids = GetLongs(display, root, "_NET_CLIENT_LIST_STACKING", XLib.XA_WINDOW);
        var windows = new Window[ids.Length];
        for (var i = 0; i < ids.Length; i++)
            windows[i] = new Window(ids[ids.Length - 1 - i]);
        return windows;
    }

    /// <summary>
    /// Drops the windows of this process (the Studio or Recorder itself, by <c>_NET_WM_PID</c>) and the
    /// shell's windows (<c>_NET_WM_WINDOW_TYPE</c> desktop or dock).
    /// </summary>
    public static IEnumerable<Window> NotStudioOrShell(this IEnumerable<Window> windows, SafeDisplayHandle display)
    {
        ArgumentNullException.ThrowIfNull(windows);
        var ownPid = (uint)Environment.ProcessId;
        return windows.Where(window =>
        {
            if (window.GetPid(display) == ownPid)
                return false;

            var types = GetLongs(display, window, "_NET_WM_WINDOW_TYPE", XLib.XA_ATOM);
            if (types.Length == 0)
                return true;

            var desktop = Atom(display, "_NET_WM_WINDOW_TYPE_DESKTOP");
            var dock = Atom(display, "_NET_WM_WINDOW_TYPE_DOCK");
            return !types.Contains(desktop) && !types.Contains(dock);
        });
    }

    /// <summary>
    /// Keeps the windows that are viewable (mapped, with mapped ancestors) and not hidden
    /// (<c>_NET_WM_STATE</c> without <c>_NET_WM_STATE_HIDDEN</c>, e.g. not minimized).
    /// </summary>
    public static IEnumerable<Window> InForeground(this IEnumerable<Window> windows, SafeDisplayHandle display)
    {
        ArgumentNullException.ThrowIfNull(windows);
        return windows.Where(window =>
        {
            if (XLib.XGetWindowAttributes(display, window.Id, out var attributes) == 0 ||
                attributes.map_state != XLib.IsViewable)
                return false;

            var states = GetLongs(display, window, "_NET_WM_STATE", XLib.XA_ATOM);
            return states.Length == 0 || !states.Contains(Atom(display, "_NET_WM_STATE_HIDDEN"));
        });
    }

    /// <summary>The process id from <c>_NET_WM_PID</c>; 0 when the window does not set it.</summary>
    public static uint GetPid(this Window window, SafeDisplayHandle display)
    {
        var pid = GetLongs(display, window, "_NET_WM_PID", XLib.XA_CARDINAL);
        return pid.Length > 0 ? (uint)pid[0] : 0;
    }

    /// <summary>
    /// The instance name, the first part of <c>WM_CLASS</c> (e.g. "gtk3-widget-factory"); empty when the
    /// window does not set it.
    /// </summary>
    public static string GetWmClass(this Window window, SafeDisplayHandle display)
    {
        // WM_CLASS holds two NUL-terminated Latin-1 strings: the instance and the class.
        var bytes = GetBytes(display, window, "WM_CLASS", XLib.XA_STRING);
        var end = Array.IndexOf(bytes, (byte)0);
        return Encoding.Latin1.GetString(bytes, 0, end < 0 ? bytes.Length : end);
    }

    /// <summary>
    /// The window's rectangle in root window (screen) coordinates; empty when the window no longer
    /// exists.
    /// </summary>
    public static Rectangle GetVisibleGeometry(this Window window, SafeDisplayHandle display, Window rootWindow)
    {
        // The attributes' position is relative to the parent (a window manager frame, typically), so
        // the window's origin is translated to the root window instead.
        if (XLib.XGetWindowAttributes(display, window.Id, out var attributes) == 0 ||
            XLib.XTranslateCoordinates(display, window.Id, rootWindow.Id, 0, 0, out var x, out var y, out _) == 0)
            return Rectangle.Empty;

        return new Rectangle(x, y, attributes.width, attributes.height);
    }

    private static nuint Atom(SafeDisplayHandle display, string name) => XLib.XInternAtom(display, name, 0);

    /// <summary>A format-32 property as its items (Xlib returns them as C longs); empty when absent.</summary>
    private static nuint[] GetLongs(SafeDisplayHandle display, Window window, string property, nuint type)
    {
        if (!TryGetProperty(display, window, property, type, 32, out var data, out var count))
            return [];

        try
        {
            var items = new nuint[count];
            for (var i = 0; i < items.Length; i++)
                items[i] = (nuint)Marshal.ReadIntPtr(data, i * IntPtr.Size);
            return items;
        }
        finally
        {
            XLib.XFree(data);
        }
    }

    /// <summary>A format-8 property as its bytes; empty when absent.</summary>
    private static byte[] GetBytes(SafeDisplayHandle display, Window window, string property, nuint type)
    {
        if (!TryGetProperty(display, window, property, type, 8, out var data, out var count))
            return [];

        try
        {
            var bytes = new byte[count];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            return bytes;
        }
        finally
        {
            XLib.XFree(data);
        }
    }

    /// <summary>
    /// Reads a whole property of the given type and format. On success the caller frees
    /// <paramref name="data"/> with XFree.
    /// </summary>
    private static bool TryGetProperty(SafeDisplayHandle display, Window window, string property, nuint type,
        int format, out nint data, out int count)
    {
        count = 0;
        var status = XLib.XGetWindowProperty(display, window.Id, Atom(display, property), 0, int.MaxValue, 0,
            type, out var actualType, out var actualFormat, out var itemCount, out _, out data);
        if (status != XLib.Success || data == 0)
        {
            data = 0;
            return false;
        }

        if (actualType != type || actualFormat != format || itemCount == 0)
        {
            XLib.XFree(data);
            data = 0;
            return false;
        }

        count = (int)itemCount;
        return true;
    }
}
