using System.Globalization;
using Avalonia.Data.Converters;

namespace Runner.Converters;

/// <summary>
/// True when a [Flags] enum value has the flag named by the converter parameter
/// (<c>ConverterParameter=READONLY</c>); false for an unknown name.
/// </summary>
public sealed class EnumHasFlagConverter : IValueConverter
{
    public static EnumHasFlagConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Enum flags && parameter is string name
           && Enum.TryParse(flags.GetType(), name, ignoreCase: false, out var flag) && flag is Enum flagValue
           && flags.HasFlag(flagValue);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
