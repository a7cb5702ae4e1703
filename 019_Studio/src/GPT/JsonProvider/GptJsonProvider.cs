using System.Text.Json;

namespace Studio.GPT.JsonProvider;

/// <summary>
/// The JSON of the GPT service and its models (the chat messages, functions, page elements and
/// window descriptions of folder 010, the query options and results of folder 008), written the
/// way folder 010's client writes its requests and read the way it reads the answers.
/// </summary>
public interface IGptJsonProvider
{
    /// <summary>
    /// The options: members by their C# names, read without regard to case; bytes as base64;
    /// numbers read from strings as well. Read-only.
    /// </summary>
    JsonSerializerOptions Options { get; }

    string ToJson<T>(T value);

    /// <exception cref="JsonException">The text is not JSON of <typeparamref name="T"/>.</exception>
    T? FromJson<T>(string json);
}

public sealed class GptJsonProvider : IGptJsonProvider
{
    public GptJsonProvider()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
            // Without it a struct's public fields (ClassificationResult, VectorDBQueryResult) would be left out.
            IncludeFields = true,
        };
        options.MakeReadOnly(populateMissingResolver: true);
        Options = options;
    }

    public JsonSerializerOptions Options { get; }

    public string ToJson<T>(T value) => JsonSerializer.Serialize(value, Options);

    public T? FromJson<T>(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        return JsonSerializer.Deserialize<T>(json, Options);
    }
}
