using System.Runtime.InteropServices;

namespace XdoLib;

/// <summary>The keyboard calls of libxdo, on the window that has the focus.</summary>
public sealed partial class Xdo
{
    /// <summary><c>CURRENTWINDOW</c>: the focused window, reached through XTEST.</summary>
    private const nuint CurrentWindow = 0;

    /// <summary>Types the text, mapping a spare key code for a character the keyboard layout lacks.</summary>
    /// <exception cref="InvalidOperationException">libxdo reported a failure.</exception>
    internal void EnterText(string text, TimeSpan delay) => Check(xdo_enter_text_window(_handle, CurrentWindow, text, Microseconds(delay)), "type the text");

    /// <summary>Presses and releases one key combination, such as <c>ctrl+c</c> or <c>Return</c>.</summary>
    /// <exception cref="InvalidOperationException">libxdo reported a failure, such as an unknown key name.</exception>
    internal void SendKeySequence(string keySequence, TimeSpan delay)
        => Check(xdo_send_keysequence_window(_handle, CurrentWindow, keySequence, Microseconds(delay)), $"press '{keySequence}'");

    private static uint Microseconds(TimeSpan delay) => (uint)Math.Clamp(delay.TotalMicroseconds, 0, uint.MaxValue);

    private static void Check(int result, string what)
    {
        if (result != 0)
            throw new InvalidOperationException($"libxdo could not {what}.");
    }

    [LibraryImport(LibXdo, StringMarshalling = StringMarshalling.Utf8)]
    private static partial int xdo_enter_text_window(SafeXdoHandle xdo, nuint window, string text, uint delay);

    [LibraryImport(LibXdo, StringMarshalling = StringMarshalling.Utf8)]
    private static partial int xdo_send_keysequence_window(SafeXdoHandle xdo, nuint window, string keySequence, uint delay);
}
