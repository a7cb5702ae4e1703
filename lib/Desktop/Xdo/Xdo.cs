using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;

namespace XdoLib;

/// <summary>A libxdo instance, made by <c>xdo_new</c> and freed by <c>xdo_free</c>.</summary>
[SupportedOSPlatform("linux")]
public sealed partial class Xdo : IXdo
{
    private const string LibXdo = "libxdo.so.3";

    private readonly SafeXdoHandle _handle;

    /// <summary>Creates an instance on the default display.</summary>
    /// <exception cref="InvalidOperationException">libxdo cannot open the display.</exception>
    public Xdo()
    {
        // libxdo opens its own connection; Xlib's threads and error handler are set up first.
        XLib.EnsureInitialized();
        _handle = xdo_new(null);
        if (_handle.IsInvalid)
        {
            _handle.Dispose();
            throw new InvalidOperationException("xdo_new failed: cannot open the X display.");
        }
    }

    /// <summary>Frees the instance and closes its connection.</summary>
    public void Dispose() => _handle.Dispose();

    [LibraryImport(LibXdo, StringMarshalling = StringMarshalling.Utf8)]
    private static partial SafeXdoHandle xdo_new(string? display);

    [LibraryImport(LibXdo)]
    private static partial void xdo_free(nint xdo);

    /// <summary>An <c>xdo_t*</c>.</summary>
    private sealed class SafeXdoHandle : SafeHandle
    {
        public SafeXdoHandle() : base(IntPtr.Zero, ownsHandle: true)
        {
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            xdo_free(handle);
            return true;
        }
    }
}
