namespace Evvivio.Common
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The type as C# writes it without namespaces, e.g. <c>List&lt;String&gt;</c>,
        /// <c>Int32[]</c>, <c>Dictionary&lt;String, Object&gt;</c>.
        /// </summary>
        public static string Representation(this Type type)
        {
            if (type.IsArray)
            {
                return Representation(type.GetElementType()!) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            var name = type.Name;
            var tick = name.IndexOf('`');
            return (tick < 0 ? name : name[..tick]) + "<" + string.Join(", ", type.GetGenericArguments().Select(Representation)) + ">";
        }
    }
}
