namespace UI.Flowchart.Services.CanvasShiftDirection;
/// <summary>
/// Which way the canvas shifts; None means no shift is applied.
/// </summary>
public enum ShiftDirections
{
    None,

    Straight,
    Circular
}
