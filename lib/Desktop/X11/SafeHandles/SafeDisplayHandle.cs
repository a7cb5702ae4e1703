using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace EVVIVIO.X11.SafeHandles;

/// <summary>A connection to an X server (an Xlib <c>Display*</c>), closed with <c>XCloseDisplay</c> on release.</summary>
[SupportedOSPlatform("linux")]
public sealed class SafeDisplayHandle : SafeHandle
{
    /// <summary>Creates an invalid handle.</summary>
    public SafeDisplayHandle() : base(IntPtr.Zero, ownsHandle: true)
    {
    }

    /// <summary>Wraps a display pointer that <see cref="XLib"/> opened.</summary>
    internal SafeDisplayHandle(nint display) : base(IntPtr.Zero, ownsHandle: true)
    {
        SetHandle(display);
    }

    /// <inheritdoc />
    public override bool IsInvalid => handle == IntPtr.Zero;

    /// <inheritdoc />
    protected override bool ReleaseHandle()
    {
        XLib.ForgetDisplay(handle);
        XLib.XCloseDisplayNative(handle);
        return true;
    }
}
