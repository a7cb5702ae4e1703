using System.Globalization;
using Avalonia.Data.Converters;

namespace Runner.Converters;

/// <summary>
/// True when an enum value's name is one of the comma-separated names of the converter parameter
/// (<c>ConverterParameter=Error,RobotLog</c>); used to pick style classes of chat messages.
/// </summary>
public sealed class EnumIsConverter : IValueConverter
{
    public static EnumIsConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Enum enumValue || parameter is not string names)
            return false;
        var name = enumValue.ToString();
        return names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(name, StringComparer.Ordinal);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
