using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;

namespace Studio.Data.Converters;

/// <summary>
/// Turns the bytes of an image file (PNG, JPEG and the other formats Avalonia reads), such as an
/// activity's icon, into a <see cref="Bitmap"/>. A null or empty array, or bytes that are not an
/// image, give null, so no image is shown.
/// </summary>
public sealed class ByteToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is byte[] bytes ? ToBitmap(bytes) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    /// <summary>
    /// Decodes the image in <paramref name="bytes"/>; null when there are none or they are not an
    /// image.
    /// </summary>
    internal static Bitmap? ToBitmap(byte[] bytes)
    {
        if (bytes.Length == 0)
        {
            return null;
        }

        try
        {
            // The bitmap is decoded at once, so the stream can be closed right after.
            using var stream = new MemoryStream(bytes, writable: false);
            return new Bitmap(stream);
        }
        catch (ArgumentException)
        {
            // Avalonia reports data it cannot decode as an ArgumentException.
            return null;
        }
    }
}
