namespace Desktop.Core.Keyboard;

/// <summary>Drives the keyboard, into the window that has the focus.</summary>
public interface IKeyboardEmulator
{
    /// <summary>Types the text as if the user typed it; any character, whatever the keyboard layout.</summary>
    void TypeText(string text);

    /// <summary>
    /// Presses and releases key combinations: X key names joined by <c>+</c> (<c>ctrl+c</c>, <c>alt+F4</c>,
    /// <c>Return</c>), several separated by spaces.
    /// </summary>
    void SendKeys(string keySequence);
}
