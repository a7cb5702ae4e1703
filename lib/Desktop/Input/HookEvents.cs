using System.Drawing;
using Activities.Desktop.Core;

namespace Desktop.Core.Input;

/// <summary>A key event with its keysym.</summary>
internal sealed record KeyboardEvent(uint KeySym) : IKeyboardEventV2;

/// <summary>A mouse button press.</summary>
internal sealed record MouseClickEvent(MouseClickType ClickType, Point Location) : IMouseClickEvent;

/// <summary>A pointer motion.</summary>
internal sealed record MouseMoveEvent(Point Location) : IMouseMoveEvent;
