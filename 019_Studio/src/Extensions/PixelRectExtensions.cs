/*
 * Converts an Avalonia PixelRect to a System.Drawing Rectangle, copying position and size
 * unchanged.
 */
using System.Drawing;
using Avalonia;

namespace Studio.Extensions;

internal static class PixelRectExtensions
{
    internal static Rectangle ToRectangle(this PixelRect pixelRectganle)
        => new(pixelRectganle.X, pixelRectganle.Y, pixelRectganle.Width, pixelRectganle.Height);
}
