using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using BR.Enums;

namespace Studio.Converters;

/// <summary>
/// Gives the display name of an enum member (its Display attribute, else its name); other values
/// give their text, and null gives null.
/// </summary>
public sealed class EnumToDisplayValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Enum member ? EnumHelper.GetDisplayValue(member) : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
