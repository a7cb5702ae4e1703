/*
 * Lists the session's layout handles and turns each into a KeyboardLayout: the id is the low 32
 * bits of the handle in hexadecimal, and the name is the display name of the culture in its low 16
 * bits. The current layout is read from the foreground window's thread. A switch looks up the
 * handle again by id, then applies it both here and in the foreground window.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace KeyboardLayouts;

/// <summary>
/// The input locales of the Windows session (<c>GetKeyboardLayoutList</c>). The current layout is
/// that of the foreground window's thread, since Windows keeps one a thread; switching asks the
/// foreground window to change it (<c>WM_INPUTLANGCHANGEREQUEST</c>) and switches this thread too.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
    private const uint WM_INPUTLANGCHANGEREQUEST = 0x0050;

    public IReadOnlyList<KeyboardLayout> GetLayouts()
    {
        // A null buffer makes the call return only the number of layouts, which sizes the array
        // below.
        var count = GetKeyboardLayoutList(0, null);
        if (count <= 0)
        {
            return [];
        }

        var handles = new nint[count];
        count = GetKeyboardLayoutList(handles.Length, handles);
        // The second call reports how many entries it filled, which can be fewer than the array
        // holds; Take keeps only those, and a zero or negative count gives an empty list.
        return handles.Take(Math.Max(count, 0)).Select(ToLayout).ToList();
    }

    public KeyboardLayout? GetCurrentLayout()
    {
        var thread = GetWindowThreadProcessId(GetForegroundWindow(), out _);
        var handle = GetKeyboardLayout(thread);
        return handle == 0 ? null : ToLayout(handle);
    }

    public bool TrySetCurrentLayout(KeyboardLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        var count = GetKeyboardLayoutList(0, null);
        var handles = new nint[Math.Max(count, 0)];
        GetKeyboardLayoutList(handles.Length, handles);
        // Handles are matched by their 8-digit id, so a layout read earlier still finds its
        // current handle. When none matches, FirstOrDefault yields 0 and the switch is refused.
        var handle = handles.FirstOrDefault(h => Id(h) == layout.Id);
        if (handle == 0)
        {
            return false;
        }

        ActivateKeyboardLayout(handle, 0);
        var window = GetForegroundWindow();
        // With no foreground window, only this thread is switched and the result is true;
        // otherwise the result is whether the request could be posted.
        return window == 0 || PostMessage(window, WM_INPUTLANGCHANGEREQUEST, 0, handle);
    }

    /// <summary>The handle as 8 hexadecimal digits: the layout in the high word, the language in the low one.</summary>
    private static string Id(nint handle) => ((ulong)handle & 0xFFFFFFFF).ToString("X8", CultureInfo.InvariantCulture);

    private static KeyboardLayout ToLayout(nint handle)
    {
        var id = Id(handle);
        // The language is the low 16 bits of the handle, read as a culture identifier.
        var language = (int)((ulong)handle & 0xFFFF);
        try
        {
            return new KeyboardLayout(id, CultureInfo.GetCultureInfo(language).DisplayName);
        }
        catch (CultureNotFoundException)
        {
            // An identifier with no known culture falls back to the id as the name.
            return new KeyboardLayout(id, id);
        }
    }

    [DllImport("user32.dll")]
    private static extern int GetKeyboardLayoutList(int count, [Out] nint[]? list);

    [DllImport("user32.dll")]
    private static extern nint GetKeyboardLayout(uint threadId);

    [DllImport("user32.dll")]
    private static extern nint ActivateKeyboardLayout(nint layout, uint flags);

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);
}
