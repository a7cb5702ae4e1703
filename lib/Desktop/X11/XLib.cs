using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11.SafeHandles;

namespace EVVIVIO.X11;

/// <summary>Calls into libX11.</summary>
[SupportedOSPlatform("linux")]
public static unsafe partial class XLib
{
    internal const string LibX11 = "libX11.so.6";

    internal const int Success = 0;
    internal const int IsViewable = 2;
    internal const int ZPixmap = 2;
    internal const int LSBFirst = 0;
    internal const nuint AnyPropertyType = 0;
    internal const nuint XA_ATOM = 4;
    internal const nuint XA_CARDINAL = 6;
    internal const nuint XA_STRING = 31;
    internal const nuint XA_WINDOW = 33;

    /// <summary>The displays opened through <see cref="XOpenDisplay"/> that are still open.</summary>
    private static readonly ConcurrentDictionary<nint, byte> _ownDisplays = new();

    /// <summary>The error handler that was installed before ours, unless it was Xlib's default one.</summary>
    private static readonly delegate* unmanaged<nint, nint, int> _previousErrorHandler;

    static XLib()
    {
        // Displays are used from several threads (the input hook runs on its own one), so Xlib's
        // locking is turned on before anything else. Calling it again later is harmless.
        XInitThreads();

        // Xlib's default error handler ends the process, and a window can vanish at any time
        // between listing it and reading its properties (BadWindow). Errors on our own displays
        // are therefore ignored; the calls that caused them report failure by their return value.
        // An application handler that was there before (e.g. the UI toolkit's) keeps getting the
        // errors of its own displays. Setting null installs the default handler, so the second
        // call returns the default handler's address to compare with.
        var previous = XSetErrorHandler(null);
        var defaultHandler = XSetErrorHandler(&OnXError);
        _previousErrorHandler = (nint)previous == (nint)defaultHandler ? null : previous;
    }

    /// <summary>Opens a connection to the X server.</summary>
    /// <param name="displayName">The display, e.g. ":0"; null takes the DISPLAY environment variable.</param>
    /// <returns>The connection; dispose it to close it.</returns>
    /// <exception cref="InvalidOperationException">The display cannot be opened.</exception>
    public static SafeDisplayHandle XOpenDisplay(string? displayName = null)
    {
        var display = XOpenDisplayNative(displayName);
        if (display == 0)
        {
            var name = displayName ?? Environment.GetEnvironmentVariable("DISPLAY");
            throw new InvalidOperationException($"Cannot open the X display '{name}'.");
        }

        _ownDisplays.TryAdd(display, 0);
        return new SafeDisplayHandle(display);
    }

    /// <summary>The root window of the display's default screen.</summary>
    public static Window XDefaultRootWindow(SafeDisplayHandle display) => new(XDefaultRootWindowNative(display));

    /// <summary>Runs the static constructor, so that threads and the error handler are set up
    /// before a library that opens its own display (libxdo) is used.</summary>
    internal static void EnsureInitialized()
    {
    }

    /// <summary>Removes a display that is being closed from the displays whose errors are ignored.</summary>
    internal static void ForgetDisplay(nint display) => _ownDisplays.TryRemove(display, out _);

    [UnmanagedCallersOnly]
    private static int OnXError(nint display, nint errorEvent)
    {
        if (_previousErrorHandler != null && !_ownDisplays.ContainsKey(display))
            return _previousErrorHandler(display, errorEvent);

        return 0;
    }

    [LibraryImport(LibX11)]
    private static partial int XInitThreads();

    [LibraryImport(LibX11)]
    private static partial delegate* unmanaged<nint, nint, int> XSetErrorHandler(delegate* unmanaged<nint, nint, int> handler);

    [LibraryImport(LibX11, EntryPoint = "XOpenDisplay", StringMarshalling = StringMarshalling.Utf8)]
    private static partial nint XOpenDisplayNative(string? displayName);

    [LibraryImport(LibX11, EntryPoint = "XCloseDisplay")]
    internal static partial int XCloseDisplayNative(nint display);

    [LibraryImport(LibX11, EntryPoint = "XDefaultRootWindow")]
    private static partial nuint XDefaultRootWindowNative(SafeDisplayHandle display);

    [LibraryImport(LibX11, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial nuint XInternAtom(SafeDisplayHandle display, string atomName, int onlyIfExists);

    [LibraryImport(LibX11)]
    internal static partial int XGetWindowProperty(SafeDisplayHandle display, nuint window, nuint property,
        nint longOffset, nint longLength, int delete, nuint requestedType, out nuint actualType,
        out int actualFormat, out nuint itemCount, out nuint bytesAfter, out nint data);

    [LibraryImport(LibX11)]
    internal static partial int XFree(nint data);

    [LibraryImport(LibX11)]
    internal static partial int XGetWindowAttributes(SafeDisplayHandle display, nuint window,
        out XWindowAttributes attributes);

    [LibraryImport(LibX11)]
    internal static partial int XTranslateCoordinates(SafeDisplayHandle display, nuint sourceWindow,
        nuint destinationWindow, int sourceX, int sourceY, out int destinationX, out int destinationY,
        out nuint child);

    [LibraryImport(LibX11)]
    internal static partial int XFlush(SafeDisplayHandle display);

    [LibraryImport(LibX11)]
    internal static partial int XSync(SafeDisplayHandle display, int discard);

    [LibraryImport(LibX11)]
    internal static partial XImage* XGetImage(SafeDisplayHandle display, nuint drawable, int x, int y,
        uint width, uint height, nuint planeMask, int format);

    [LibraryImport(LibX11)]
    internal static partial nuint XkbKeycodeToKeysym(SafeDisplayHandle display, byte keycode, int group, int level);
}

/// <summary>The Xlib <c>XWindowAttributes</c> structure (C longs and pointers are pointer-sized on Linux).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct XWindowAttributes
{
    public int x, y;
    public int width, height;
    public int border_width;
    public int depth;
    public nint visual;
    public nuint root;
    public int @class;
    public int bit_gravity;
    public int win_gravity;
    public int backing_store;
    public nuint backing_planes;
    public nuint backing_pixel;
    public int save_under;
    public nuint colormap;
    public int map_installed;
    public int map_state;
    public nint all_event_masks;
    public nint your_event_mask;
    public nint do_not_propagate_mask;
    public int override_redirect;
    public nint screen;
}

/// <summary>The Xlib <c>XImage</c> structure, up to the function table that holds <c>destroy_image</c>.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct XImage
{
    public int width, height;
    public int xoffset;
    public int format;
    public byte* data;
    public int byte_order;
    public int bitmap_unit;
    public int bitmap_bit_order;
    public int bitmap_pad;
    public int depth;
    public int bytes_per_line;
    public int bits_per_pixel;
    public nuint red_mask;
    public nuint green_mask;
    public nuint blue_mask;
    public nint obdata;
    public nint create_image;
    public delegate* unmanaged<XImage*, int> destroy_image;
    public nint get_pixel;
    public nint put_pixel;
    public nint sub_image;
    public nint add_pixel;
}
