namespace Evvivio.Common
{
    /// <summary>Downloads an address as bytes or as text; the token cancels the download.</summary>
    public interface IHttpClientService
    {
        /// <param name="address">An http(s) URL, a <c>file:</c> URI or an absolute local path.</param>
        Task<byte[]> DownloadByteArrayAsync(string address, CancellationToken cancellationToken);

        /// <inheritdoc cref="DownloadByteArrayAsync"/>
        Task<string> DownloadStringAsync(string address, CancellationToken cancellationToken);
    }

    /// <summary>
    /// <see cref="IHttpClientService"/> over one shared <see cref="HttpClient"/>; <c>file:</c> URIs and local paths
    /// are read from disk, so that a package feed may be a local folder.
    /// </summary>
    public class HttpClientService : IHttpClientService, IDisposable
    {
        private readonly HttpClient _client = new();

        public async Task<byte[]> DownloadByteArrayAsync(string address, CancellationToken cancellationToken)
        {
            var uri = ToUri(address);
            return uri.IsFile
                ? await File.ReadAllBytesAsync(uri.LocalPath, cancellationToken)
                : await _client.GetByteArrayAsync(uri, cancellationToken);
        }

        public async Task<string> DownloadStringAsync(string address, CancellationToken cancellationToken)
        {
            var uri = ToUri(address);
            return uri.IsFile
                ? await File.ReadAllTextAsync(uri.LocalPath, cancellationToken)
                : await _client.GetStringAsync(uri, cancellationToken);
        }

        public void Dispose() => _client.Dispose();

        /// <exception cref="ArgumentException">The address is neither an absolute URI nor an absolute path.</exception>
        private static Uri ToUri(string address)
            => Uri.TryCreate(address, UriKind.Absolute, out var uri)
                ? uri
                : throw new ArgumentException($"'{address}' is not an absolute address.", nameof(address));
    }
}
