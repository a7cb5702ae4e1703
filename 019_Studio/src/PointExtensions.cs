using Avalonia;
using Avalonia.VisualTree;
using System.Numerics;

namespace Studio;

internal static class PointExtensions
{
	/// <summary>
	/// Checks whether dropPosition, expressed relative to relativeToElement, falls inside element;
	/// returns false when element is null or has no translation path.
	/// </summary>
	internal static bool IsDirectlyOverElement(this Point dropPosition, Visual? element, Visual relativeToElement)
	{
		if (element == null)
			return false;

		if (element.TranslatePoint(default, relativeToElement) is not { } offset)
			return false;

		var relativePoint = new Point(dropPosition.X - offset.X, dropPosition.Y - offset.Y);

		// Bounds carries the element's own offset within its parent, so the element-local
		// relativePoint is tested against a rectangle of the element's size at the origin.
		return new Rect(element.Bounds.Size).Contains(relativePoint);
	}

	internal static Point ToAvaloniaPoint(this Vector2 vector2)
	{
		return new(vector2.X, vector2.Y);
	}

	internal static Vector2 ToVector2(this Point point)
	{
		// Narrowing to float can lose precision on large coordinates.
		return new((float)point.X, (float)point.Y);
	}
}
