using System.Numerics;

namespace UI.Flowchart.Services.CanvasShiftDirection;

/// <summary>
/// How far the canvas's content moves each frame while a node is dragged near the viewport's edge:
/// away from the edge the pointer is at, so what lies beyond that edge comes into view. The speed
/// eases towards the wanted one, so the shift starts and stops smoothly; once the pointer is gone
/// (null) it slows down to a stop.
/// </summary>
internal abstract class DirectionCalculator
{
    /// <summary>Canvas units per second at full speed.</summary>
    private const float MaxSpeed = 900;

    /// <summary>How much of the gap to the wanted speed is closed per second.</summary>
    private const float Easing = 8;

    private Vector2? _mousePos;
    private Vector2 _viewportSize;
    private Vector2 _velocity;
    private TimeSpan? _lastRenderingTime;

    internal void SetViewportMousePos(Vector2? mousePos) => _mousePos = mousePos;

    internal void SetViewportSize(float width, float height) => _viewportSize = new Vector2(width, height);

    /// <summary>The shift for the frame rendered at <paramref name="renderingTime"/>.</summary>
    internal Vector2 ComputeDirection(TimeSpan renderingTime)
    {
        float elapsed = _lastRenderingTime is { } last ? (float)Math.Clamp((renderingTime - last).TotalSeconds, 0, 0.1) : 0;
        _lastRenderingTime = renderingTime;
        var wanted = _mousePos is { } pos && _viewportSize.X > 0 && _viewportSize.Y > 0
            ? -ComputeStrength(pos, _viewportSize) * MaxSpeed
            : Vector2.Zero;
        _velocity += (wanted - _velocity) * MathF.Min(1, Easing * elapsed);
        return _velocity * elapsed;
    }

    /// <summary>The edge the pointer is near and how near, each axis in [-1, 1], for the pointer in the viewport.</summary>
    private protected abstract Vector2 ComputeStrength(Vector2 mousePos, Vector2 viewportSize);
}

/// <summary>Shifts along each axis whose edge band (a tenth of the viewport, 30 to 80 units) the pointer is in.</summary>
internal sealed class StraightDirectionCalculator : DirectionCalculator
{
    private protected override Vector2 ComputeStrength(Vector2 mousePos, Vector2 viewportSize)
        => new(Axis(mousePos.X, viewportSize.X), Axis(mousePos.Y, viewportSize.Y));

    private static float Axis(float position, float size)
    {
        float band = Math.Clamp(size / 10, 30, 80);
        if (position < band)
            return -MathF.Min(1, (band - position) / band);

        if (position > size - band)
            return MathF.Min(1, (position - (size - band)) / band);

        return 0;
    }
}

/// <summary>Shifts towards the pointer once it is outside an ellipse filling four fifths of the viewport.</summary>
internal sealed class CircularDirectionCalculator : DirectionCalculator
{
    private const float InnerPart = 0.8f;

    private protected override Vector2 ComputeStrength(Vector2 mousePos, Vector2 viewportSize)
    {
        var half = viewportSize / 2;
        var fromCenter = (mousePos - half) / half;
        float distance = fromCenter.Length();
        if (distance <= InnerPart)
            return Vector2.Zero;

        float strength = MathF.Min(1, (distance - InnerPart) / (1 - InnerPart));
        return fromCenter / distance * strength;
    }
}
