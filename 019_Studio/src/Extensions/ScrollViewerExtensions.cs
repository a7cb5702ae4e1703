/*
 * Scrolls a ScrollViewer along one axis by replacing Offset with a new vector that keeps the other
 * axis's current value.
 */
using Avalonia;
using Avalonia.Controls;

namespace Studio.Extensions;

internal static class ScrollViewerExtensions
{
    internal static void ScrollToHorizontalOffset(this ScrollViewer scrollViewer, double horizontalOffset)
        => scrollViewer.Offset = new Avalonia.Vector(horizontalOffset, scrollViewer.Offset.Y);

    internal static void ScrollToVerticalOffset(this ScrollViewer scrollViewer, double verticalOffset)
        => scrollViewer.Offset = new Avalonia.Vector(scrollViewer.Offset.X, verticalOffset);
}
