using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Studio.Converters;

/// <summary>
/// The background colour of a dependency manager row: a light accent for a package the project depends on
/// (<c>true</c>), none for the others.
/// </summary>
public sealed class BrushColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? Color.Parse("#E8F0FE") : Colors.Transparent;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
