using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using BR.Logic;

namespace Studio.Data.Converters;

/// <summary>
/// Gives the screenshot that a step's property value keeps of its element (the base64 image of
/// its XPath settings) as an <see cref="Image"/>, for a tooltip: at least 50 units on each side
/// and at most 500, never larger than the picture itself. A value that is not a
/// <see cref="StepPropertyValue"/>, or one without a screenshot that can be read, gives null.
/// </summary>
public sealed class StepPropertyValueToImageConverter : IValueConverter
{
    private const double MinSide = 50.0;
    private const double MaxSide = 500.0;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not StepPropertyValue propertyValue
            || Base64ToBitmapConverter.ToBitmap(propertyValue.ScreenShotBase64) is not { } bitmap)
        {
            return null;
        }

        return new Image
        {
            Source = bitmap,
            MinWidth = MinSide,
            MinHeight = MinSide,
            MaxWidth = Math.Min(bitmap.Size.Width, MaxSide),
            MaxHeight = Math.Min(bitmap.Size.Height, MaxSide),
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
