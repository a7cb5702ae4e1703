using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

/// <summary>
/// Shortens text longer than <see cref="MaxLength"/> characters to that many: its beginning
/// followed by "…". Shorter text, and values that are not strings, pass unchanged.
/// </summary>
public sealed class TextTrimmerConverter : IValueConverter
{
    private const string Ellipsis = "…";

    /// <summary>
    /// The most characters the result has, the ellipsis included; 0 (the default) or less leaves
    /// every text whole.
    /// </summary>
    public int MaxLength { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string text || MaxLength <= 0 || text.Length <= MaxLength)
        {
            return value;
        }

        return text[..(MaxLength - Ellipsis.Length)] + Ellipsis;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
