namespace BR
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The type as it reads in code, without namespaces: a generic type with its type arguments
        /// in angle brackets ("Dictionary&lt;String, List&lt;Int32&gt;&gt;"), an array with its brackets,
        /// a nested type after its declaring type and a dot.
        /// </summary>
        public static string Representation(this Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType()!.Representation() + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            var name = type.IsNested && !type.IsGenericParameter ? type.DeclaringType!.Representation() + "." + type.Name : type.Name;
            if (!type.IsGenericType)
            {
                return name;
            }

            var tick = name.IndexOf('`');
            return (tick < 0 ? name : name[..tick]) + "<" + string.Join(", ", type.GetGenericArguments().Select(Representation)) + ">";
        }
    }
}
