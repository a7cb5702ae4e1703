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

    /// <summary>The canvas at rest, as after an arrow end's drag: no shift.</summary>
    Default = None,

    /// <summary>A node's drag: the canvas shifts towards the pointer, corners included.</summary>
    Corners = Circular
}
