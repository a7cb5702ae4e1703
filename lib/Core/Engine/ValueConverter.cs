/*
 * Converts a loosely typed value to a target type by trying several approaches in order: JSON
 * deserialization, null to the type's default, an instance that already fits, a user-defined cast
 * operator, enum parsing and finally an IConvertible change. The first approach that applies
 * returns, and a value none of them handles ends in InvalidCastException.
 */
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace BR.Engine
{
    /// <summary>Turns a value read from a file, passed in or given by an expression into the type a property or variable has.</summary>
    internal static class ValueConverter
    {
        public static object? Convert(object? value, Type type)
        {
            if (value is JToken token)
            {
                // A JSON null becomes the type's default, so an int target yields 0 instead of
                // failing inside ToObject.
                return token.Type == JTokenType.Null ? Default(type) : token.ToObject(type);
            }

            if (value is null)
            {
                return Default(type);
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            // For an int? target the operator, enum and IConvertible checks run against int; the
            // boxed int they produce is also a valid int? value.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // Cast operators may be declared on either the target type or the value's own type, so
            // both are searched, and the first match wins.
            var cast = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                             .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                             .FirstOrDefault(m => m.Name is "op_Implicit" or "op_Explicit"
                                                  && m.ReturnType == target
                                                  && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (cast != null)
            {
                return cast.Invoke(null, new[] { value });
            }

            if (target.IsEnum)
            {
                // A string is parsed as a case-sensitive member name; a number maps to the member
                // with that value, even if no member has it.
                return value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value);
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                // The invariant culture makes "1.5" convert to the same double on every machine.
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }

            throw new InvalidCastException($"A value of type {value.GetType()} cannot be used as {type}.");
        }

        /// <summary>
        /// A value type gets a zeroed instance, and for a Nullable type this is null.
        /// </summary>
        private static object? Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
