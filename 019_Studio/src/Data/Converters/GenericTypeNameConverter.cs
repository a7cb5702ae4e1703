using System.Globalization;
using System.Text;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Studio.Data.Converters;

/// <summary>
/// Writes a <see cref="Type"/> the way it reads in code, without namespaces: a generic type with
/// its type arguments in angle brackets in place of the "`1" of its .NET name, and an array with
/// its brackets, so a dictionary of strings to lists of int arrays gives
/// "Dictionary&lt;String, List&lt;Int32[]&gt;&gt;" where .NET writes "Dictionary`2". Null gives
/// null, and a value that is not a type gives <see cref="AvaloniaProperty.UnsetValue"/>.
/// </summary>
public sealed class GenericTypeNameConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value switch
        {
            null => null,
            Type type => GetName(type),
            _ => AvaloniaProperty.UnsetValue,
        };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => BindingOperations.DoNothing;

    private static string GetName(Type type)
    {
        if (type.IsArray)
        {
            return GetName(type.GetElementType()!) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
        }

        if (!type.IsGenericType)
        {
            return type.Name;
        }

        // A nested type of a generic type also carries its outer type's arguments; only the
        // arguments past those belong to its own name (none when the name has no "`").
        var name = new StringBuilder();
        var tickIndex = type.Name.IndexOf('`');
        name.Append(tickIndex < 0 ? type.Name : type.Name[..tickIndex]);
        if (tickIndex >= 0)
        {
            var arguments = type.GetGenericArguments();
            var ownCount = int.Parse(type.Name[(tickIndex + 1)..], CultureInfo.InvariantCulture);
            name.Append('<')
                .Append(string.Join(", ", arguments.Skip(arguments.Length - ownCount).Select(GetName)))
                .Append('>');
        }

        return name.ToString();
    }
}
