/*
 * Writes the two path types as their ToString text and reads them back by passing the string to
 * the matching constructor. A JSON null maps to a null value both ways.
 */
using Newtonsoft.Json;

namespace Evvivio.Common
{
    /// <summary>
    /// Writes <see cref="FilePath"/> and <see cref="DirectoryPath"/> as plain JSON strings and reads them back.
    /// </summary>
    internal sealed class PathJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(FilePath) || objectType == typeof(DirectoryPath);

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
            writer.WriteValue(value?.ToString());

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            // Any other token, such as a number or an object, throws instead of being converted.
            var path = reader.Value as string
                       ?? throw new JsonSerializationException($"A string was expected for {objectType.Name}, not {reader.TokenType}.");

            // Anything but FilePath becomes a DirectoryPath, which holds only because CanConvert
            // admits just these two types.
            return objectType == typeof(FilePath) ? new FilePath(path) : new DirectoryPath(path);
        }
    }
}
