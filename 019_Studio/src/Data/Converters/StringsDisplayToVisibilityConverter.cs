/*
 * Maps the strings display setting to a boolean: false for Full, and true for any other mode or
 * for a value that isn't a StringsDisplayMode. ConvertBack isn't supported.
 */
using Studio.Settings;
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters
{
    public class StringsDisplayToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is StringsDisplayMode settingModeValue)
                return settingModeValue switch
                {
                    StringsDisplayMode.Full => false,
                    _ => true
                };

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
