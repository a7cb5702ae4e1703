using System.Globalization;
using Avalonia.Data.Converters;
using Runner.Views;

namespace Runner.Converters;

/// <summary>Picture bytes (a contact's icon) to a bitmap; anything else gives no picture.</summary>
public sealed class BytesToBitmapConverter : IValueConverter
{
    public static BytesToBitmapConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => ImageBytes.ToBitmap(value as byte[]);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
