namespace UI.Flowchart.Services.CanvasShiftDirection;
/// <summary>
/// Which way the canvas shifts; None means no shift is applied.
/// </summary>
public enum ShiftDirections
{
    None,

    Straight,
    Circular,

    /// <summary>The name the canvas uses for <see cref="None"/>.</summary>
    Off = None,

    /// <summary>An arrow end's drag: the canvas shifts along the edge the pointer nears.</summary>
    Default = Straight,

    /// <summary>A node's drag: the canvas shifts towards the pointer, corners included.</summary>
    Corners = Circular
}
