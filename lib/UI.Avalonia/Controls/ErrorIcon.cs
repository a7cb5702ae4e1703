using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

namespace UI.Controls
{
    /// <summary>The mark drawn on an item that has errors: a red disc with an exclamation mark.</summary>
    public class ErrorIcon : Panel
    {
        public ErrorIcon()
        {
            Children.Add(new Ellipse { Fill = Brushes.Firebrick });
            Children.Add(new TextBlock
            {
                Text = "!",
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });
        }
    }
}
