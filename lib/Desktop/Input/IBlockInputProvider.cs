namespace Desktop.Core.Input;

/// <summary>Keeps the user's keyboard and mouse away from the desktop while a robot works on it.</summary>
public interface IBlockInputProvider
{
    /// <summary>
    /// Blocks the user's keyboards and pointers until the result is disposed; the input that the program emulates
    /// (XTEST: the keyboard and mouse emulators, libxdo) still goes through.
    /// </summary>
    IDisposable BlockInput();
}
