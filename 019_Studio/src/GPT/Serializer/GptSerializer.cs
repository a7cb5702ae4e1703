using System.Text.Json;
using Studio.GPT.JsonProvider;

namespace Studio.GPT.Serializer;

/// <summary>
/// Keeps the GPT models the Studio's tools hold on to (a chat with the service, the page elements
/// or window descriptions sent with a question, query options) in files and streams, as the JSON
/// of <see cref="IGptJsonProvider"/>.
/// </summary>
public interface IGptSerializer
{
    Task SerializeAsync<T>(Stream stream, T value, CancellationToken cancellationToken = default);

    /// <exception cref="JsonException">The stream does not hold JSON of <typeparamref name="T"/>.</exception>
    Task<T?> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default);

    /// <summary>Writes the value to the file, replacing it whole: a failed write leaves the file as it was. The folder is created when missing.</summary>
    Task SaveAsync<T>(string path, T value, CancellationToken cancellationToken = default);

    /// <summary>The value of the file; the default of <typeparamref name="T"/> when there is no such file.</summary>
    /// <exception cref="JsonException">The file does not hold JSON of <typeparamref name="T"/>.</exception>
    Task<T?> LoadAsync<T>(string path, CancellationToken cancellationToken = default);
}

public sealed class GptSerializer : IGptSerializer
{
    private readonly IGptJsonProvider _jsonProvider;

    public GptSerializer(IGptJsonProvider jsonProvider)
    {
        _jsonProvider = jsonProvider;
    }

    public Task SerializeAsync<T>(Stream stream, T value, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        return JsonSerializer.SerializeAsync(stream, value, _jsonProvider.Options, cancellationToken);
    }

    public async Task<T?> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(stream);
        return await JsonSerializer.DeserializeAsync<T>(stream, _jsonProvider.Options, cancellationToken).ConfigureAwait(false);
    }

    public async Task SaveAsync<T>(string path, T value, CancellationToken cancellationToken = default)
    {
        var fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        var temporary = fullPath + ".tmp";
        try
        {
            await using (var stream = File.Create(temporary))
            {
                await SerializeAsync(stream, value, cancellationToken).ConfigureAwait(false);
            }

            File.Move(temporary, fullPath, overwrite: true);
        }
        finally
        {
            File.Delete(temporary);
        }
    }

    public async Task<T?> LoadAsync<T>(string path, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(path))
        {
            return default;
        }

        await using var stream = File.OpenRead(path);
        return await DeserializeAsync<T>(stream, cancellationToken).ConfigureAwait(false);
    }
}
