using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Studio.ViewModels.ProjectScreen.Panels;

namespace Studio.Converters;

/// <summary>The icon of an error's kind in the errors panel: the error or the warning sign.</summary>
public class ExceptionImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not ErrorKind kind)
        {
            return null;
        }

        return new TextBlock
        {
            Text = kind == ErrorKind.Error ? "\u26D4" : "\u26A0",
            Foreground = kind == ErrorKind.Error ? Brushes.Firebrick : Brushes.DarkOrange,
            Margin = new Avalonia.Thickness(4d, 0d)
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
