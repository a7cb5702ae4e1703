namespace Runner.Core.Services;

/// <summary>
/// Downloads through one shared <see cref="HttpClient"/>; a failed request throws
/// <see cref="HttpRequestException"/>.
/// </summary>
public sealed class HttpClientService : IHttpClientService, IDisposable
{
    private readonly HttpClient _httpClient = new();

    /// <inheritdoc />
    public Task<byte[]> DownloadByteArrayAsync(string url, CancellationToken cancellationToken)
        => _httpClient.GetByteArrayAsync(url, cancellationToken);

    /// <inheritdoc />
    public Task<string> DownloadStringAsync(string url, CancellationToken cancellationToken)
        => _httpClient.GetStringAsync(url, cancellationToken);

    /// <summary>
    /// Called by the container that owns the service.
    /// </summary>
    public void Dispose() => _httpClient.Dispose();
}
