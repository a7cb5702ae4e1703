using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

/// <summary>
/// Runs the value through each of <see cref="Converters"/> in turn, each getting the result of the
/// one before, with the same target type, parameter and culture; converting back runs them in
/// the opposite order. A converter that gives <see cref="AvaloniaProperty.UnsetValue"/>,
/// <see cref="BindingOperations.DoNothing"/> or a <see cref="BindingNotification"/> ends the chain
/// with that result.
/// </summary>
public sealed class CombinedConverter : IValueConverter
{
    /// <summary>
    /// The converters, first to last; with none the value passes unchanged.
    /// </summary>
    public IList<IValueConverter> Converters { get; set; } = new List<IValueConverter>();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        foreach (var converter in Converters)
        {
            value = converter.Convert(value, targetType, parameter, culture);
            if (EndsChain(value))
            {
                break;
            }
        }

        return value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        foreach (var converter in Converters.Reverse())
        {
            value = converter.ConvertBack(value, targetType, parameter, culture);
            if (EndsChain(value))
            {
                break;
            }
        }

        return value;
    }

    private static bool EndsChain(object? value)
        => value == AvaloniaProperty.UnsetValue || value == BindingOperations.DoNothing || value is BindingNotification;
}
