using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

/// <summary>
/// Multiplies a number by the converter parameter, for example a width of 300 with the parameter
/// "0.5" gives 150.0. The parameter may be a number or text in the invariant culture (a dot before
/// the decimals), as written in XAML. The result is a double; a value or a parameter that is not a
/// number gives <see cref="AvaloniaProperty.UnsetValue"/>.
/// </summary>
public sealed class MultiplierConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => TryGetNumber(value, out var number) && TryGetNumber(parameter, out var factor)
            ? number * factor
            : AvaloniaProperty.UnsetValue;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    private static bool TryGetNumber(object? value, out double number)
    {
        switch (value)
        {
            case string text:
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            case double or float or decimal or int or long or short or byte or uint or ulong or ushort or sbyte:
                number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            default:
                number = 0;
                return false;
        }
    }
}
