using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Studio.Localization;

namespace Studio.Data.Converters;

/// <summary>
/// Gives the text shown for a property's value in a step's text, such as a
/// StepPropertyValue's ValueRepresentation (its expression, else its fixed value): the value's
/// text, or the localized "(empty)" (<see cref="UIElements.Script_EmptyTextBlock_Representation"/>)
/// for null or empty text, so that the link to the property never shrinks to nothing.
/// </summary>
public sealed class ValueRepresentationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = System.Convert.ToString(value, culture);
        return string.IsNullOrEmpty(text) ? UIElements.Script_EmptyTextBlock_Representation : text;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
