namespace UI.Flowchart.Models;

/// <summary>
/// The bounds of a flowchart item before and after a move or a resize.
/// </summary>
public sealed class BoundsChangedEventArgs : System.EventArgs
{
    public BoundsChangedEventArgs(RectangleBounds oldBounds, RectangleBounds newBounds)
    {
        OldBounds = oldBounds;
        NewBounds = newBounds;
    }

    public RectangleBounds OldBounds { get; }

    public RectangleBounds NewBounds { get; }

    public bool IsPositionChanged => OldBounds.Left != NewBounds.Left || OldBounds.Top != NewBounds.Top;

    public bool IsSizeChanged => OldBounds.Width != NewBounds.Width || OldBounds.Height != NewBounds.Height;

    public float OldX => OldBounds.Left;

    public float OldY => OldBounds.Top;

    public float NewX => NewBounds.Left;

    public float NewY => NewBounds.Top;
}
