using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace UI.Converters
{
    /// <summary>
    /// Turns a bool into the application resource (a brush) named by <see cref="TrueValue"/> or
    /// <see cref="FalseValue"/>, looked up for the current theme variant.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        /// <summary>The resource key used for true.</summary>
        public string TrueValue { get; set; } = string.Empty;

        /// <summary>The resource key used for false (and for anything that is not true).</summary>
        public string FalseValue { get; set; } = string.Empty;

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var key = value is true ? TrueValue : FalseValue;
            var application = Application.Current;
            return application != null && application.TryGetResource(key, application.ActualThemeVariant, out var resource)
                ? resource
                : AvaloniaProperty.UnsetValue;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => BindingOperations.DoNothing;
    }
}
