using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Svg.Skia;

namespace Studio.Data.Converters;

/// <summary>
/// Draws an icon given as SVG text (a step's or an activity's image); other values give nothing.
/// </summary>
public sealed class SvgToVectorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string svg && SvgSource.LoadFromSvg(svg) is { } source
            ? new Image { Source = new SvgImage { Source = source } }
            : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
