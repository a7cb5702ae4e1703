using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11.SafeHandles;

namespace EVVIVIO.X11;

/// <summary>Calls into libXtst: the RECORD extension (global input hooks) and XTEST (fake input).</summary>
[SupportedOSPlatform("linux")]
internal static unsafe partial class XTst
{
    private const string LibXtst = "libXtst.so.6";

    /// <summary><c>XRecordAllClients</c>: record the requests and events of every client.</summary>
    public const nuint XRecordAllClients = 3;

    /// <summary>The category of intercepted data that the server sent (events).</summary>
    public const int XRecordFromServer = 0;

    [LibraryImport(LibXtst)]
    public static partial int XRecordQueryVersion(SafeDisplayHandle display, out int major, out int minor);

    [LibraryImport(LibXtst)]
    public static partial XRecordRange* XRecordAllocRange();

    [LibraryImport(LibXtst)]
    public static partial nuint XRecordCreateContext(SafeDisplayHandle display, int datumFlags, nuint* clients,
        int clientCount, XRecordRange** ranges, int rangeCount);

    [LibraryImport(LibXtst)]
    public static partial int XRecordEnableContext(SafeDisplayHandle display, nuint context,
        delegate* unmanaged<nint, XRecordInterceptData*, void> callback, nint closure);

    [LibraryImport(LibXtst)]
    public static partial int XRecordDisableContext(SafeDisplayHandle display, nuint context);

    [LibraryImport(LibXtst)]
    public static partial int XRecordFreeContext(SafeDisplayHandle display, nuint context);

    [LibraryImport(LibXtst)]
    public static partial void XRecordFreeData(XRecordInterceptData* data);

    [LibraryImport(LibXtst)]
    public static partial int XTestQueryExtension(SafeDisplayHandle display, out int eventBase, out int errorBase,
        out int major, out int minor);

    [LibraryImport(LibXtst)]
    public static partial int XTestFakeMotionEvent(SafeDisplayHandle display, int screen, int x, int y, nuint delay);
}

/// <summary>
/// The RECORD extension's <c>XRecordRange</c>: first/last pairs of request, reply, event and error
/// numbers to intercept. Only the fields this project sets are named.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
internal struct XRecordRange
{
    /// <summary>The first core or extension device event (key, button, motion) to intercept.</summary>
    [FieldOffset(18)] public byte device_events_first;

    /// <summary>The last device event to intercept.</summary>
    [FieldOffset(19)] public byte device_events_last;
}

/// <summary>The RECORD extension's <c>XRecordInterceptData</c>: one piece of intercepted protocol.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct XRecordInterceptData
{
    public nuint id_base;
    public nuint server_time;
    public nuint client_seq;
    public int category;
    public int client_swapped;
    public byte* data;

    /// <summary>The length of <see cref="data"/> in 4-byte units.</summary>
    public nuint data_len;
}
