using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;

namespace Desktop.Core.Input;

/// <summary>
/// Grabs every physical keyboard and pointer (the XInput2 slave devices other than XTEST's) on a connection of its own:
/// a grabbed slave's events reach neither its master device nor any window, while XTEST's devices go on. The X
/// server ends the grabs when the connection closes, so the user gets the input back even if the program dies.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed unsafe partial class X11BlockInputProvider : IBlockInputProvider
{
    private const string LibXi = "libXi.so.6";
    private const int XIAllDevices = 0;
    private const int XISlavePointer = 3;
    private const int XISlaveKeyboard = 4;
    private const int XIGrabModeAsync = 1;
    private const int GrabSuccess = 0;

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException">No X display, no XInput 2, or a device can't be grabbed (another
    /// program holds it); nothing stays grabbed then.</exception>
    public IDisposable BlockInput()
    {
        var display = XLib.XOpenDisplay();
        try
        {
            int major = 2, minor = 0;
            if (XIQueryVersion(display, ref major, ref minor) != XLib.Success)
                throw new InvalidOperationException("The X server has no XInput 2.");

            var root = XLib.XDefaultRootWindow(display).Value.Value;
            // No event is selected: the grabbed devices' events are dropped.
            var noEvents = stackalloc byte[4];
            var mask = new XIEventMask { deviceid = XIAllDevices, mask_len = 4, mask = noEvents };
            foreach (var (id, name) in PhysicalDevices(display))
            {
                mask.deviceid = id;
                var status = XIGrabDevice(display, id, root, 0, 0, XIGrabModeAsync, XIGrabModeAsync, 0, &mask);
                if (status != GrabSuccess)
                    throw new InvalidOperationException($"The X server did not grab the device '{name}' (status {status}).");
            }

            XLib.XSync(display, 0);
            return display;
        }
        catch
        {
            display.Dispose();
            throw;
        }
    }

    private static List<(int Id, string Name)> PhysicalDevices(SafeDisplayHandle display)
    {
        var devices = XIQueryDevice(display, XIAllDevices, out var count);
        try
        {
            var physical = new List<(int, string)>();
            for (var i = 0; i < count; i++)
            {
                var device = devices[i];
                var name = Marshal.PtrToStringUTF8(device.name) ?? "";
                if (device.use is XISlavePointer or XISlaveKeyboard && device.enabled != 0 && !name.Contains("XTEST", StringComparison.Ordinal))
                    physical.Add((device.deviceid, name));
            }

            return physical;
        }
        finally
        {
            if (devices != null)
                XIFreeDeviceInfo(devices);
        }
    }

    [LibraryImport(LibXi)]
    private static partial int XIQueryVersion(SafeDisplayHandle display, ref int major, ref int minor);

    [LibraryImport(LibXi)]
    private static partial XIDeviceInfo* XIQueryDevice(SafeDisplayHandle display, int deviceId, out int count);

    [LibraryImport(LibXi)]
    private static partial void XIFreeDeviceInfo(XIDeviceInfo* info);

    [LibraryImport(LibXi)]
    private static partial int XIGrabDevice(SafeDisplayHandle display, int deviceId, nuint grabWindow, nuint time, nuint cursor,
        int grabMode, int pairedDeviceMode, int ownerEvents, XIEventMask* mask);

    /// <summary>XInput2's <c>XIDeviceInfo</c>.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XIDeviceInfo
    {
        public int deviceid;
        public nint name;
        public int use;
        public int attachment;
        public int enabled;
        public int num_classes;
        public nint classes;
    }

    /// <summary>XInput2's <c>XIEventMask</c>.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XIEventMask
    {
        public int deviceid;
        public int mask_len;
        public byte* mask;
    }
}
