/*
 * Converts RecorderApplicationOptions to JSON text and back with System.Text.Json. It uses one
 * shared options object whose converters write enums as names and cultures as culture names.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EVVIVIO.Recorder.Options
{
    /// <summary>
    /// The options as JSON: modes by name, the culture by its name (e.g. "ru-RU").
    /// </summary>
    public sealed class RecorderApplicationOptionsJsonSerializer : IRecorderApplicationOptionsSerializer
    {
        /// <summary>
        /// Built once and shared, since every call uses the same converters.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            Converters = { new JsonStringEnumConverter(), new CultureInfoConverter() }
        };

        public string Serialize(RecorderApplicationOptions options)
        {
            return JsonSerializer.Serialize(options, JsonOptions);
        }

        /// <summary>Throws <see cref="JsonException"/> for text that is not the options' JSON.</summary>
        public RecorderApplicationOptions Deserialize(ReadOnlySpan<char> serializedValue)
        {
            // A JSON null literal deserializes to null, which is turned into a JsonException, so
            // callers get either the options or that exception.
            return JsonSerializer.Deserialize<RecorderApplicationOptions>(serializedValue, JsonOptions)
                   ?? throw new JsonException("The options are null.");
        }

        private sealed class CultureInfoConverter : JsonConverter<CultureInfo>
        {
            public override CultureInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                try
                {
                    // predefinedOnly makes any name the runtime does not know fail with
                    // CultureNotFoundException. It is rethrown as JsonException so a bad culture
                    // fails like other bad JSON.
                    return CultureInfo.GetCultureInfo(reader.GetString() ?? "", predefinedOnly: true);
                }
                catch (CultureNotFoundException e)
                {
                    throw new JsonException(e.Message, e);
                }
            }

            public override void Write(Utf8JsonWriter writer, CultureInfo value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.Name);
            }
        }
    }
}
