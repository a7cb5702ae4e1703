using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using Avalonia.Data;
using Avalonia.Data.Converters;
using PluginInstaller.InstallableExtension;

namespace Studio.Converters;

/// <summary>
/// Gives the display name of a web driver or browser extension type: the localized name of its
/// <see cref="ExtensionTypes"/> member (its Display attribute, such as "Google Chrome extension"
/// for <see cref="ExtensionTypes.Chrome"/>), else the member's own name. Other values give their
/// text, and null gives null.
/// </summary>
public sealed class PluginNameConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is ExtensionTypes type ? GetDisplayName(type) : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    private static string GetDisplayName(ExtensionTypes type)
    {
        var name = type.ToString();
        return typeof(ExtensionTypes).GetField(name)?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? name;
    }
}
