using Avalonia;
using Avalonia.Controls;

namespace Highlighter.Avalonia
{
    /// <summary>A corner of a screen's working area.</summary>
    public enum ScreenCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    /// <summary>Hides and places the windows of the pickers and the recorder.</summary>
    public static class WindowPlacementExtensions
    {
        /// <summary>
        /// Hides the window that holds <paramref name="visual"/>; disposing the result shows it again (once).
        /// Nothing happens when the visual is not inside a window.
        /// </summary>
        public static IDisposable HideTopLevelWindow(this Visual visual)
        {
            var window = TopLevel.GetTopLevel(visual) as Window;
            window?.Hide();
            return new ShowAgain(window);
        }

        /// <summary>
        /// The position, in screen pixels, that puts <paramref name="window"/> into the given corner of the
        /// working area of its screen (or of the primary screen); null when there is no screen.
        /// </summary>
        public static PixelPoint? GetScreenCornerPosition(this Window window, ScreenCorner corner)
        {
            var screen = window.Screens.ScreenFromWindow(window) ?? window.Screens.Primary;
            if (screen == null)
            {
                return null;
            }

            var area = screen.WorkingArea;
            var size = PixelSize.FromSize(window.FrameSize ?? window.ClientSize, screen.Scaling);
            var left = area.X;
            var right = area.Right - size.Width;
            var top = area.Y;
            var bottom = area.Bottom - size.Height;
            return corner switch
            {
                ScreenCorner.TopLeft => new PixelPoint(left, top),
                ScreenCorner.TopRight => new PixelPoint(right, top),
                ScreenCorner.BottomLeft => new PixelPoint(left, bottom),
                _ => new PixelPoint(right, bottom)
            };
        }

        /// <summary>Shows a hidden window again on the first dispose.</summary>
        private sealed class ShowAgain(Window? window) : IDisposable
        {
            private Window? _window = window;

            public void Dispose()
            {
                _window?.Show();
                _window = null;
            }
        }
    }
}
