/*
 * A multi-binding converter that subtracts the second bound double from the first, so 300.0 and
 * 120.0 give 180.0. Any other input yields UnsetValue, and ConvertBack isn't supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

public sealed class SubstractValueConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
    {
        object? value = values[0];
        // Both values must be boxed doubles; a boxed int fails this pattern and falls through to
        // UnsetValue.
        if (value is double firstNum)
        {
            value = values[1];
            if (value is double secondNum)
                return firstNum - secondNum;
        }

        return AvaloniaProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
