using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace BR.Enums
{
    /// <summary>
    /// Converts enum members to and from the text shown to the user: the member's
    /// <see cref="DisplayAttribute"/> name (localised when it names a resource type), else its
    /// <see cref="DescriptionAttribute"/>, else the member name.
    /// </summary>
    public static class EnumHelper
    {
        public static string GetDisplayValue<T>(this T value) where T : struct, Enum => GetDisplayValue((Enum)value);

        /// <summary>
        /// A value that is no single member (a flags combination, an undefined number) gives its
        /// <see cref="Enum.ToString()"/> text.
        /// </summary>
        public static string GetDisplayValue(Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field is null ? name : GetDisplayValue(field);
        }

        /// <summary>
        /// The display values of all members, in declaration order.
        /// </summary>
        public static string[] GetDisplayValues(Type enumType) =>
            GetMembers(enumType).Select(GetDisplayValue).ToArray();

        /// <summary>
        /// Accepts a display value or a member name; anything else throws <see cref="ArgumentException"/>.
        /// </summary>
        public static object ConvertFromDisplayValue(string displayValue, Type enumType)
        {
            ArgumentNullException.ThrowIfNull(displayValue);

            var field = GetMembers(enumType).FirstOrDefault(f => GetDisplayValue(f) == displayValue)
                        ?? GetMembers(enumType).FirstOrDefault(f => f.Name == displayValue)
                        ?? throw new ArgumentException($"'{displayValue}' is no display value of {enumType.Name}.", nameof(displayValue));

            return field.GetValue(null)!;
        }

        public static T ConvertFromDisplayValue<T>(this string displayValue) where T : struct, Enum =>
            (T)ConvertFromDisplayValue(displayValue, typeof(T));

        private static FieldInfo[] GetMembers(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException($"{enumType} is not an enum type.", nameof(enumType));

            return enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        private static string GetDisplayValue(FieldInfo field) =>
            field.GetCustomAttribute<DisplayAttribute>()?.GetName()
            ?? field.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? field.Name;
    }
}
