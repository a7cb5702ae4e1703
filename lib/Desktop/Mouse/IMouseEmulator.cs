using System.Drawing;

namespace Desktop.Core.Mouse;

/// <summary>Drives the mouse pointer.</summary>
public interface IMouseEmulator
{
    /// <summary>Moves the pointer to a point in screen coordinates.</summary>
    void MoveCursorTo(Point location);
}
