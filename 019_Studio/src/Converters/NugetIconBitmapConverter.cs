using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Studio.Data.Converters;

namespace Studio.Converters;

/// <summary>
/// Gives a package's icon: the image of its bytes, else (no icon, or bytes that are no image) the Studio's
/// "undefined" icon.
/// </summary>
public sealed class NugetIconBitmapConverter : IValueConverter
{
    private static readonly Lazy<Bitmap> DefaultIcon = new(() => new Bitmap(AssetLoader.Open(new Uri("avares://Studio/Assets/Icons/Undefined.png"))));

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => (value is byte[] bytes ? ByteToBitmapConverter.ToBitmap(bytes) : null) ?? DefaultIcon.Value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
