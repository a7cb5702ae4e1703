using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace Studio.Data.Converters;

/// <summary>
/// Turns an image file written as base64 text, such as the screenshot an XPath keeps of its
/// element, into a <see cref="Bitmap"/>. Null or empty text, text that is not base64, and data that
/// is not an image give null, so no image is shown.
/// </summary>
public sealed class Base64ToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string base64 ? ToBitmap(base64) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    /// <summary>
    /// Decodes the base64 text and then the image in it; null when either fails.
    /// </summary>
    internal static Bitmap? ToBitmap(string? base64)
    {
        if (string.IsNullOrEmpty(base64))
        {
            return null;
        }

        byte[] bytes;
        try
        {
            bytes = System.Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }

        return ByteToBitmapConverter.ToBitmap(bytes);
    }
}
