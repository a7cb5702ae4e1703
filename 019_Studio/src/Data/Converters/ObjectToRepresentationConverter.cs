using System.Collections;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Studio.Localization;

namespace Studio.Data.Converters;

/// <summary>
/// Gives the text shown for a variable's or a member's value: "null" for null, the number of
/// items after the type for a collection (<see cref="UIElements.ContextDetailWindow_CollectionCount_Format"/>),
/// else the value's own text.
/// </summary>
public sealed class ObjectToRepresentationConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value switch
        {
            null => "null",
            string text => text,
            ICollection collection => $"{BR.TypeExtensions.Representation(value.GetType())} ({string.Format(culture, UIElements.ContextDetailWindow_CollectionCount_Format, collection.Count)})",
            _ => System.Convert.ToString(value, culture),
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;
}
