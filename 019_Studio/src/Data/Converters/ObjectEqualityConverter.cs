using System.Collections;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

/// <summary>
/// Tells whether the value equals the converter parameter, as a bool, for example to check the
/// radio button or show the panel of the one mode that a property holds. The two are compared
/// with <see cref="Comparer"/>. A parameter written in XAML is text, so when exactly one of the two
/// is a string, the other is compared by its text in the invariant culture: an enum value
/// <c>Full</c> equals the parameter "Full".
/// </summary>
public sealed class ObjectEqualityConverter : IValueConverter
{
    /// <summary>
    /// How the two are compared; when null, with <see cref="object.Equals(object, object)"/>. The
    /// application's instance sets <see cref="StringComparer.Ordinal"/>, which compares text
    /// character by character, case included, and anything else with Equals.
    /// </summary>
    public IEqualityComparer? Comparer { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string ^ parameter is string)
        {
            value = ToText(value);
            parameter = ToText(parameter);
        }

        return Comparer?.Equals(value, parameter) ?? Equals(value, parameter);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    private static string? ToText(object? value) => System.Convert.ToString(value, CultureInfo.InvariantCulture);
}
