using System.Drawing;

namespace Desktop.Core.Input;

/// <summary>The mouse pointer moved.</summary>
public interface IMouseMoveEvent
{
    /// <summary>The pointer's new position in screen coordinates.</summary>
    Point Location { get; }
}
