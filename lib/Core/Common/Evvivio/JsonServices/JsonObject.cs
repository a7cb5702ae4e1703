using System.Globalization;
using System.Text.Json;

namespace Evvivio.Common.JsonServices
{
    /// <summary>
    /// A read-only view of a JSON value. Indexing never gives null: a missing member, or a member of
    /// something that is not an object, gives a value whose <see cref="HasValue"/> is false, so
    /// lookups can be chained.
    /// </summary>
    public sealed class JsonObject
    {
        private static readonly JsonObject Missing = new(default);

        private readonly JsonElement _element;

        private JsonObject(JsonElement element)
        {
            _element = element;
        }

        /// <summary>
        /// Throws <see cref="JsonException"/> when the text is not JSON.
        /// </summary>
        public static JsonObject Parse(string json) => new(JsonSerializer.Deserialize<JsonElement>(json));

        public JsonObject this[string key] =>
            _element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(key, out var member)
                ? new JsonObject(member)
                : Missing;

        /// <summary>
        /// False for a missing member and for JSON null.
        /// </summary>
        public bool HasValue => _element.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null);

        // The host answers "not found" with -1 in some replies and with the string "-1" in others, so
        // numeric strings count too.
        public bool TryGetInt32(out int value) => _element.ValueKind switch
        {
            JsonValueKind.Number => _element.TryGetInt32(out value),
            JsonValueKind.String => int.TryParse(_element.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value),
            _ => Fail(out value)
        };

        public bool TryGetInt64(out long value) => _element.ValueKind switch
        {
            JsonValueKind.Number => _element.TryGetInt64(out value),
            JsonValueKind.String => long.TryParse(_element.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value),
            _ => Fail(out value)
        };

        public bool TryGetString(out string value)
        {
            value = _element.ValueKind == JsonValueKind.String ? _element.GetString()! : string.Empty;
            return _element.ValueKind == JsonValueKind.String;
        }

        public bool TryGetBoolean(out bool value)
        {
            value = _element.ValueKind == JsonValueKind.True;
            return _element.ValueKind is JsonValueKind.True or JsonValueKind.False;
        }

        /// <summary>
        /// The text of a string; the raw JSON of any other value; null when there is no value.
        /// </summary>
        public string? GetString() => _element.ValueKind switch
        {
            JsonValueKind.String => _element.GetString(),
            JsonValueKind.Undefined or JsonValueKind.Null => null,
            _ => _element.GetRawText()
        };

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when the value is not a number.
        /// </summary>
        public double GetDouble() => _element.ValueKind == JsonValueKind.Number
            ? _element.GetDouble()
            : throw new InvalidOperationException($"The JSON value is {_element.ValueKind}, not a number.");

        /// <summary>
        /// The raw JSON text; empty when there is no value.
        /// </summary>
        public override string ToString() => _element.ValueKind == JsonValueKind.Undefined ? string.Empty : _element.GetRawText();

        private static bool Fail<T>(out T value) where T : struct
        {
            value = default;
            return false;
        }
    }
}
