namespace KeyboardLayouts;

/// <summary>A keyboard layout of the user's session.</summary>
/// <param name="Id">
/// The system's name of the layout: on Linux the XKB layout, with its variant in brackets
/// (<c>us</c>, <c>de(nodeadkeys)</c>); on Windows the layout handle in hexadecimal (<c>04090409</c>).
/// </param>
/// <param name="Name">The name to show, such as <c>English (US)</c>; the id when the system gives none.</param>
public sealed record KeyboardLayout(string Id, string Name)
{
    public override string ToString() => Name;
}

/// <summary>
/// Lists the keyboard layouts the user switches between and switches them, so that typed text and
/// recorded keys come out in the layout they were meant for.
/// </summary>
public interface IKeyboardLayoutsWorker
{
    /// <summary>The layouts the user switches between, in the system's order; empty when they can't be read.</summary>
    IReadOnlyList<KeyboardLayout> GetLayouts();

    /// <summary>The layout in use; null when it can't be read.</summary>
    KeyboardLayout? GetCurrentLayout();

    /// <summary>Switches to the layout, which must be one of <see cref="GetLayouts"/> (compared by id).</summary>
    /// <returns>Whether the system took the switch.</returns>
    bool TrySetCurrentLayout(KeyboardLayout layout);
}
