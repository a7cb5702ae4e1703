namespace UI.Flowchart.Models;

/// <summary>
/// An axis-aligned rectangle on the flowchart canvas, in canvas units.
/// </summary>
public readonly struct RectangleBounds
{
    public RectangleBounds(float x, float y, float width, float height)
    {
        Left = x;
        Top = y;
        Width = width;
        Height = height;
    }

    public float Left { get; }

    public float Top { get; }

    public float Width { get; }

    public float Height { get; }

    public float Right => Left + Width;

    public float Bottom => Top + Height;

    /// <summary>
    /// Rectangles that only touch at an edge intersect too, so a zero-sized item on a viewport edge
    /// still counts as visible.
    /// </summary>
    public bool IntersectsWith(RectangleBounds other)
        => other.Left <= Right && other.Right >= Left && other.Top <= Bottom && other.Bottom >= Top;

    public bool Contains(System.Numerics.Vector2 point, float margin = 0)
        => point.X >= Left - margin && point.X <= Right + margin && point.Y >= Top - margin && point.Y <= Bottom + margin;
}
