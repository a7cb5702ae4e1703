using System.Collections.Concurrent;
using Evvivio.Common;

namespace BR.Dependencies.Services
{
    /// <summary>The icons of packages, as the bytes of their image files.</summary>
    public interface INugetIconService
    {
        /// <summary>The icon at <paramref name="iconUrl"/>; null when it can't be had (an icon is never required).</summary>
        Task<byte[]?> GetIconAsync(string iconUrl, CancellationToken cancellationToken);
    }

    /// <summary>Downloads each icon once and keeps it (or its absence) for the rest of the run.</summary>
    public class NugetIconService : INugetIconService
    {
        private readonly IHttpClientService _httpClient;
        private readonly ConcurrentDictionary<string, Task<byte[]?>> _icons = new(StringComparer.Ordinal);

        public NugetIconService(IHttpClientService httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<byte[]?> GetIconAsync(string iconUrl, CancellationToken cancellationToken)
        {
            var icon = _icons.GetOrAdd(iconUrl, Download);
            // A download is shared by every caller, so one caller's token only stops its own wait.
            return icon.WaitAsync(cancellationToken);
        }

        private async Task<byte[]?> Download(string iconUrl)
        {
            try
            {
                return await _httpClient.DownloadByteArrayAsync(iconUrl, CancellationToken.None);
            }
            catch (Exception e) when (e is HttpRequestException or IOException or UnauthorizedAccessException
                                          or ArgumentException or TaskCanceledException)
            {
                return null;
            }
        }
    }
}
