using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using BR;

namespace Studio.Data.Converters;

/// <summary>
/// Writes a <see cref="Type"/> as it reads in code (<see cref="TypeExtensions.Representation"/>).
/// Null gives null, and a value that is not a type gives <see cref="AvaloniaProperty.UnsetValue"/>.
/// </summary>
public sealed class TypeRepresentationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value switch
        {
            null => null,
            Type type => type.Representation(),
            _ => AvaloniaProperty.UnsetValue,
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
