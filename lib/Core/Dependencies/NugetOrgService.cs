using System.Text.Json;
using BR.Dependencies.Services;
using Evvivio.Common;
using Evvivio.SystemInformation.Abstractions;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;

namespace EvvivioRpa.Nuget
{
    /// <summary>A package found in a feed, at its latest version there.</summary>
    public sealed record NugetPackageInfo(string Id, NuGetVersion Version, string? Title, string? Description, string? Authors, string? IconUrl);

    /// <summary>Searches a package feed and downloads packages from it.</summary>
    public interface INugetService
    {
        /// <summary>The feed: the address of a NuGet V3 service index, or a local folder of <c>.nupkg</c> files.</summary>
        string Source { get; }

        /// <summary>The packages whose id, title, description or tags hold <paramref name="searchTerm"/>, in the feed's order.</summary>
        Task<IReadOnlyList<NugetPackageInfo>> SearchAsync(string searchTerm, int skip, int take, bool includePrerelease, CancellationToken cancellationToken);

        /// <summary>The versions of the package in the feed, oldest first; empty when the feed does not have it.</summary>
        Task<IReadOnlyList<NuGetVersion>> GetVersionsAsync(string packageId, bool includePrerelease, CancellationToken cancellationToken);

        /// <summary>The package file (<c>.nupkg</c>).</summary>
        /// <exception cref="FileNotFoundException">The feed does not have that version (local feed).</exception>
        /// <exception cref="HttpRequestException">The feed does not have that version or can't be reached.</exception>
        Task<byte[]> DownloadPackageAsync(PackageIdentity identity, CancellationToken cancellationToken);

        /// <summary>
        /// The image at the package's <see cref="NugetPackageInfo.IconUrl"/>; null when it has none or it can't be had
        /// (an icon embedded in a local package is not read).
        /// </summary>
        Task<byte[]?> GetIconAsync(NugetPackageInfo package, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The feed named by the setting <see cref="SourceVariable"/>, nuget.org by default. It speaks the NuGet V3 protocol
    /// (the service index's <c>SearchQueryService</c> and <c>PackageBaseAddress</c>) to an http(s) feed, and reads the
    /// <c>.nupkg</c> files of a local folder feed (at its top or in <c>id/version</c> folders) directly.
    /// </summary>
    public class NugetOrgService : INugetService
    {
        /// <summary>The setting (environment variable) that names the feed.</summary>
        public const string SourceVariable = "EVVIVIO_NUGET_URL";

        public const string DefaultSource = "https://api.nuget.org/v3/index.json";

        private readonly INugetIconService _iconService;
        private readonly IHttpClientService _httpClient;
        private readonly SemaphoreSlim _indexLock = new(1, 1);
        private (string Search, string PackageBase)? _resources;

        public NugetOrgService(INugetIconService iconService)
            : this(iconService, new HttpClientService(), SystemEnvironmentVariableProvider.Instance)
        {
        }

        public NugetOrgService(INugetIconService iconService, IHttpClientService httpClient, IEnvironmentVariableProvider environment)
        {
            _iconService = iconService;
            _httpClient = httpClient;
            Source = GetSource(environment);
            var path = Uri.TryCreate(Source, UriKind.Absolute, out var uri) ? uri.IsFile ? uri.LocalPath : null : Path.GetFullPath(Source);
            LocalFolder = path != null && !File.Exists(path) ? path : null;
        }

        public string Source { get; }

        /// <summary>The feed that <see cref="SourceVariable"/> names, else <see cref="DefaultSource"/>.</summary>
        public static string GetSource(IEnvironmentVariableProvider environment)
            => environment.GetEnvironmentVariable(SourceVariable) is { Length: > 0 } source ? source : DefaultSource;

        /// <summary>
        /// The folder of a local folder feed; null for a service index, which may be a file too (its resources
        /// then being <c>file:</c> addresses).
        /// </summary>
        private string? LocalFolder { get; }

        public async Task<IReadOnlyList<NugetPackageInfo>> SearchAsync(string searchTerm, int skip, int take, bool includePrerelease, CancellationToken cancellationToken)
        {
            if (LocalFolder is { } folder)
            {
                return ReadLocalFeed(folder)
                    .Where(p => includePrerelease || !p.Identity.Version.IsPrerelease)
                    .Where(p => Matches(p.Nuspec, searchTerm))
                    .GroupBy(p => p.Identity.Id, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.MaxBy(p => p.Identity.Version)!)
                    .OrderBy(p => p.Identity.Id, StringComparer.OrdinalIgnoreCase)
                    .Skip(skip).Take(take)
                    .Select(p => new NugetPackageInfo(p.Identity.Id, p.Identity.Version, p.Nuspec.GetTitle(), p.Nuspec.GetDescription(),
                        p.Nuspec.GetAuthors(), p.Nuspec.GetIconUrl()))
                    .ToList();
            }

            var (search, _) = await GetResourcesAsync(cancellationToken);
            var address = $"{search}?q={Uri.EscapeDataString(searchTerm)}&skip={skip}&take={take}&prerelease={(includePrerelease ? "true" : "false")}&semVerLevel=2.0.0";
            using var document = JsonDocument.Parse(await _httpClient.DownloadStringAsync(address, cancellationToken));
            return document.RootElement.GetProperty("data").EnumerateArray()
                .Select(p => new NugetPackageInfo(p.GetProperty("id").GetString()!, NuGetVersion.Parse(p.GetProperty("version").GetString()!),
                    OptionalString(p, "title"), OptionalString(p, "description"), Authors(p), OptionalString(p, "iconUrl")))
                .ToList();
        }

        public async Task<IReadOnlyList<NuGetVersion>> GetVersionsAsync(string packageId, bool includePrerelease, CancellationToken cancellationToken)
        {
            IEnumerable<NuGetVersion> versions;
            if (LocalFolder is { } folder)
            {
                versions = ReadLocalFeed(folder).Where(p => string.Equals(p.Identity.Id, packageId, StringComparison.OrdinalIgnoreCase)).Select(p => p.Identity.Version);
            }
            else
            {
                var (_, packageBase) = await GetResourcesAsync(cancellationToken);
                string index;
                try
                {
                    index = await _httpClient.DownloadStringAsync($"{packageBase}{packageId.ToLowerInvariant()}/index.json", cancellationToken);
                }
                catch (Exception e) when (e is HttpRequestException { StatusCode: System.Net.HttpStatusCode.NotFound }
                                              or FileNotFoundException or DirectoryNotFoundException)
                {
                    // The feed does not have the package (a feed of files has no file for it).
                    return Array.Empty<NuGetVersion>();
                }

                using var document = JsonDocument.Parse(index);
                versions = document.RootElement.GetProperty("versions").EnumerateArray().Select(v => NuGetVersion.Parse(v.GetString()!)).ToList();
            }

            return versions.Where(v => includePrerelease || !v.IsPrerelease).Distinct().Order().ToList();
        }

        public async Task<byte[]> DownloadPackageAsync(PackageIdentity identity, CancellationToken cancellationToken)
        {
            if (LocalFolder is { } folder)
            {
                var path = ReadLocalFeed(folder).FirstOrDefault(p => p.Identity.Equals(identity)).Path
                           ?? throw new FileNotFoundException($"{identity} is not in {folder}.");
                return await File.ReadAllBytesAsync(path, cancellationToken);
            }

            var (_, packageBase) = await GetResourcesAsync(cancellationToken);
            var id = identity.Id.ToLowerInvariant();
            var version = identity.Version.ToNormalizedString().ToLowerInvariant();
            return await _httpClient.DownloadByteArrayAsync($"{packageBase}{id}/{version}/{id}.{version}.nupkg", cancellationToken);
        }

        public async Task<byte[]?> GetIconAsync(NugetPackageInfo package, CancellationToken cancellationToken)
            => string.IsNullOrEmpty(package.IconUrl) ? null : await _iconService.GetIconAsync(package.IconUrl, cancellationToken);

        /// <summary>The search and package-base addresses of the service index, read once.</summary>
        private async Task<(string Search, string PackageBase)> GetResourcesAsync(CancellationToken cancellationToken)
        {
            await _indexLock.WaitAsync(cancellationToken);
            try
            {
                if (_resources is { } known)
                {
                    return known;
                }

                using var document = JsonDocument.Parse(await _httpClient.DownloadStringAsync(Source, cancellationToken));
                var resources = document.RootElement.GetProperty("resources").EnumerateArray()
                    .Select(r => (Type: r.GetProperty("@type").GetString() ?? "", Id: r.GetProperty("@id").GetString() ?? ""))
                    .ToList();
                string Find(string type) => resources.FirstOrDefault(r => r.Type.StartsWith(type, StringComparison.Ordinal)).Id
                                            ?? throw new InvalidDataException($"The feed {Source} has no {type}.");
                var packageBase = Find("PackageBaseAddress/3.0.0");
                _resources = (Find("SearchQueryService"), packageBase.EndsWith('/') ? packageBase : packageBase + "/");
                return _resources.Value;
            }
            finally
            {
                _indexLock.Release();
            }
        }

        private static IEnumerable<(PackageIdentity Identity, NuspecReader Nuspec, string Path)> ReadLocalFeed(string folder)
        {
            if (!Directory.Exists(folder))
            {
                yield break;
            }

            foreach (var path in Directory.EnumerateFiles(folder, "*.nupkg", SearchOption.AllDirectories))
            {
                NuspecReader nuspec;
                try
                {
                    using var reader = new PackageArchiveReader(path);
                    nuspec = reader.NuspecReader;
                }
                catch (Exception e) when (e is InvalidDataException or IOException or PackagingException)
                {
                    // A broken or half-written file is not a package of the feed.
                    continue;
                }

                yield return (nuspec.GetIdentity(), nuspec, path);
            }
        }

        private static bool Matches(NuspecReader nuspec, string searchTerm)
            => string.IsNullOrWhiteSpace(searchTerm)
               || new[] { nuspec.GetId(), nuspec.GetTitle(), nuspec.GetDescription(), nuspec.GetTags() }
                   .Any(text => text?.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase) == true);

        private static string? OptionalString(JsonElement element, string name)
            => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        /// <summary>The feed gives the authors as one string or as an array of them.</summary>
        private static string? Authors(JsonElement element)
            => !element.TryGetProperty("authors", out var authors) ? null
                : authors.ValueKind == JsonValueKind.Array ? string.Join(", ", authors.EnumerateArray().Select(a => a.GetString()))
                : authors.GetString();
    }
}
