using System.Drawing;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using BR.Core;

namespace Highlighter.Avalonia
{
    /// <summary>
    /// Frames a part of the screen with a borderless, topmost window that shows a caption, such as
    /// the element a robot or the user points at.
    /// </summary>
    public class ElementHighlighter : IHighliter
    {
        private Window? _window;
        private TextBlock? _caption;
        private IDisposable? _hideTimer;

        /// <summary>The frame's window, while it is shown.</summary>
        internal Window? Window => _window is { IsVisible: true } ? _window : null;

        public void Show(Rectangle rect, string text, int milliseconds)
            => Dispatcher.UIThread.Post(() => ShowFrame(rect, text, milliseconds));

        private void ShowFrame(Rectangle rect, string text, int milliseconds)
        {
            _hideTimer?.Dispose();
            if (_window == null)
            {
                _caption = new TextBlock
                {
                    Foreground = Brushes.White,
                    Background = Brushes.Red,
                    Padding = new Thickness(2, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top
                };
                _window = new Window
                {
                    SystemDecorations = SystemDecorations.None,
                    Background = Brushes.Transparent,
                    TransparencyLevelHint = [WindowTransparencyLevel.Transparent],
                    Topmost = true,
                    ShowActivated = false,
                    ShowInTaskbar = false,
                    CanResize = false,
                    Content = new Border { BorderBrush = Brushes.Red, BorderThickness = new Thickness(2), Child = _caption }
                };
            }

            _caption!.Text = text;
            _window.Position = new PixelPoint(rect.X, rect.Y);
            _window.Width = rect.Width / _window.DesktopScaling;
            _window.Height = rect.Height / _window.DesktopScaling;
            _window.Show();

            // Zero keeps the frame until the next call.
            if (milliseconds > 0)
            {
                _hideTimer = DispatcherTimer.RunOnce(() => _window.Hide(), TimeSpan.FromMilliseconds(milliseconds));
            }
        }
    }
}
