using System.Drawing;
using Activities.Desktop.Core;

namespace Desktop.Core.Input;

/// <summary>A mouse button was pressed.</summary>
public interface IMouseClickEvent
{
    /// <summary>Which button it was.</summary>
    MouseClickType ClickType { get; }

    /// <summary>The pointer's position in screen coordinates.</summary>
    Point Location { get; }
}
