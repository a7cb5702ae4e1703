using System.Numerics;

namespace UI;

/// <summary>
/// Plane geometry for drawing arrows: shortened segments, angles, rounded corners and arrowheads.
/// Angles are in degrees unless named otherwise.
/// </summary>
public static class GeometryHelper
{
    /// <summary>
    /// The point on the segment <paramref name="p1"/>–<paramref name="p2"/> at
    /// <paramref name="length"/> from <paramref name="p1"/> (<paramref name="fromStart"/>) or from
    /// <paramref name="p2"/>; a zero-length segment gives its point.
    /// </summary>
    public static Vector2 GetNewPointForShortenedLine(Vector2 p1, Vector2 p2, float length, bool fromStart)
    {
        var segment = p2 - p1;
        float segmentLength = segment.Length();
        if (segmentLength == 0)
            return p1;

        var direction = segment / segmentLength;
        return fromStart ? p1 + (direction * length) : p2 - (direction * length);
    }

    /// <summary>The signed angle that turns the first line's direction into the second's, in (-180, 180].</summary>
    public static float AngleBetween2Lines(Vector2 line1Point1, Vector2 line1Point2, Vector2 line2Point1, Vector2 line2Point2)
    {
        var a = line1Point2 - line1Point1;
        var b = line2Point2 - line2Point1;
        return ConvertToDegrees(MathF.Atan2((a.X * b.Y) - (a.Y * b.X), Vector2.Dot(a, b)));
    }

    /// <summary>
    /// In a triangle with angles <paramref name="angleA"/> and <paramref name="angleB"/> whose side
    /// opposite A is <paramref name="side"/>, the side opposite the third angle (law of sines). With
    /// A half a corner's angle and B = 90 it is how far a rounded corner's arc starts from the corner.
    /// </summary>
    public static float GetTriangleSide(float angleA, float angleB, float side)
    {
        float angleC = 180 - angleA - angleB;
        return side * MathF.Sin(ConvertToRadians(angleC)) / MathF.Sin(ConvertToRadians(angleA));
    }

    /// <summary>The point of the ellipse around <paramref name="center"/> at the angle <paramref name="baseAngle"/> + <paramref name="angleOffset"/>.</summary>
    public static Vector2 GetCirclePoint(float baseAngle, float angleOffset, float radiusX, float radiusY, Vector2 center)
    {
        float angle = ConvertToRadians(baseAngle + angleOffset);
        return new Vector2(center.X + (radiusX * MathF.Cos(angle)), center.Y + (radiusY * MathF.Sin(angle)));
    }

    public static float ConvertToDegrees(float radians) => radians * 180 / MathF.PI;

    public static float ConvertToRadians(float degrees) => degrees * MathF.PI / 180;
}
