using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Studio.Localization;

namespace Studio.Data.Converters;

/// <summary>
/// Gives the text of a comment's collapse toggle from whether the comment is collapsed: true
/// gives the localized "Expand" (<see cref="UIElements.CommentStep_Expand"/>), false the localized
/// "Collapse" (<see cref="UIElements.CommentStep_Collapse"/>). Any other value gives
/// <see cref="AvaloniaProperty.UnsetValue"/>.
/// </summary>
public sealed class BoolToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value switch
        {
            true => UIElements.CommentStep_Expand,
            false => UIElements.CommentStep_Collapse,
            _ => AvaloniaProperty.UnsetValue,
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
