// Stands in for the web-driver download servers (GitHub releases API, Chrome for Testing,
// Edge driver storage), which can't be reached here, for local runs and tests.
// Listings point back at this server; archives are built on each request. The drivers inside are
// shell scripts: the Chromium-family ones run Debian's /usr/bin/chromedriver, geckodriver only fails.
using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DriverReleases;

public static class DriverReleasesStandIn
{
    record Asset(string Name, string Entry);
    record Release(string Name, Asset[] Assets);

    const string EdgeVersion = "131.0.2903.112";
    const int Mode755 = 0b111_101_101; // rwxr-xr-x
    static readonly string[] CftPlatforms = ["linux64", "win64", "win32", "mac-x64", "mac-arm64"];
    static readonly string[] EdgePlatforms = ["linux64", "win64", "win32", "mac64"];
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null };
    static readonly byte[] ChromiumWrapper = Encoding.ASCII.GetBytes("#!/bin/sh\nexec /usr/bin/chromedriver \"$@\"\n");
    static readonly byte[] GeckoScript = Encoding.ASCII.GetBytes("#!/bin/sh\necho 'geckodriver is not available on this machine' >&2\nexit 1\n");

    // GitHub repositories served, releases newest first. The release name doubles as its tag.
    static readonly Dictionary<string, Release[]> Repos = new(StringComparer.OrdinalIgnoreCase)
    {
        ["yandex/YandexDriver"] = [Yandex("25.8.0.1234"), Yandex("25.6.0.2259")],
        ["mozilla/geckodriver"] = [Gecko("0.35.0"), Gecko("0.34.0")],
        ["operasoftware/operachromiumdriver"] = [Opera("130.0.6723.70"), Opera("129.0.6668.59")],
    };

    static Release Yandex(string v) => new(v,
        [.. new[] { "linux", "win", "mac" }.Select(p => new Asset($"yandexdriver-{v}-{p}.zip", p == "win" ? "yandexdriver.exe" : "yandexdriver"))]);

    static Release Gecko(string v) => new($"v{v}",
    [
        new($"geckodriver-v{v}-linux64.tar.gz", "geckodriver"),
        new($"geckodriver-v{v}-win64.zip", "geckodriver.exe"),
        new($"geckodriver-v{v}-macos.tar.gz", "geckodriver"),
    ]);

    static Release Opera(string v) => new($"v.{v}",
        [.. new[] { "linux64", "win64", "mac64" }.Select(p => new Asset($"operadriver_{p}.zip", $"operadriver_{p}/operadriver{(p == "win64" ? ".exe" : "")}"))]);

    /// <summary>Builds the server bound to <paramref name="url"/> (http://127.0.0.1:PORT; port 0 = a free port).</summary>
    public static WebApplication Create(string url)
    {
        var uri = new Uri(url);
        if (uri.Scheme != "http" || uri.Host != "127.0.0.1")
            throw new ArgumentException($"Only http://127.0.0.1:PORT is accepted, not {url}.", nameof(url));
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var chromeVersions = new Lazy<string[]>(ChromeVersions);

        app.MapGet("/repos/{owner}/{repo}/releases", (HttpRequest req, string owner, string repo) =>
            Repos.TryGetValue($"{owner}/{repo}", out var releases)
                ? Results.Json(releases.Select(r => new
                {
                    name = r.Name,
                    assets = r.Assets.Select(a => new
                    {
                        name = a.Name,
                        browser_download_url = $"{Base(req)}/{owner}/{repo}/releases/download/{Esc(r.Name)}/{Esc(a.Name)}",
                    }),
                }), Json)
                : Results.NotFound());

        app.MapGet("/{owner}/{repo}/releases/download/{tag}/{file}", (string owner, string repo, string tag, string file) =>
            Repos.GetValueOrDefault($"{owner}/{repo}")?.FirstOrDefault(r => r.Name == tag)?.Assets.FirstOrDefault(a => a.Name == file) is { } asset
                ? Archive(asset.Name, asset.Entry)
                : Results.NotFound());

        app.MapGet("/chrome-for-testing/known-good-versions-with-downloads.json", (HttpRequest req) =>
            Results.Json(new
            {
                versions = chromeVersions.Value.Select(v => new
                {
                    version = v,
                    revision = Revision(v),
                    downloads = new
                    {
                        chromedriver = CftPlatforms.Select(p => new
                        {
                            platform = p,
                            url = $"{Base(req)}/chrome-for-testing/{v}/{p}/chromedriver-{p}.zip",
                        }),
                    },
                }),
            }, Json));

        app.MapGet("/chrome-for-testing/{version}/{platform}/{file}", (string version, string platform, string file) =>
            chromeVersions.Value.Contains(version) && CftPlatforms.Contains(platform) && file == $"chromedriver-{platform}.zip"
                ? Archive(file, $"chromedriver-{platform}/chromedriver{(platform.StartsWith("win") ? ".exe" : "")}")
                : Results.NotFound());

        app.MapGet("/edgedriver/LATEST_STABLE", () => Results.Text(EdgeVersion, "text/plain"));

        app.MapGet("/edgedriver/{version}/{file}", (string version, string file) =>
            Version.TryParse(version, out _) && EdgePlatforms.FirstOrDefault(p => file == $"edgedriver_{p}.zip") is { } platform
                ? Archive(file, platform.StartsWith("win") ? "msedgedriver.exe" : "msedgedriver")
                : Results.NotFound());

        return app;
    }

    static string Base(HttpRequest req) => $"{req.Scheme}://{req.Host}{req.PathBase}";

    static string Esc(string segment) => Uri.EscapeDataString(segment);

    // Made-up revision numbers, stable per version.
    static string Revision(string version)
    {
        var v = Version.Parse(version);
        return (v.Major * 10000 + v.Revision).ToString();
    }

    // Oldest first: two made-up versions plus the local Chromium's (or a made-up one when there is none).
    static string[] ChromeVersions() =>
        [.. new[] { "129.0.6668.100", "131.0.6778.85", LocalChromiumVersion() ?? "133.0.6943.141" }.Distinct().OrderBy(Version.Parse)];

    static string? LocalChromiumVersion()
    {
        foreach (var exe in new[] { "chromium", "/usr/bin/chromium" })
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(exe, "--version")
                    { RedirectStandardOutput = true, RedirectStandardError = true })!;
                var stderr = process.StandardError.ReadToEndAsync(); // drained, not used
                var match = Regex.Match(process.StandardOutput.ReadToEnd(), @"\d+\.\d+\.\d+\.\d+");
                process.WaitForExit(10_000);
                if (match.Success) return match.Value;
            }
            catch (Exception) // not installed: try the next name
            {
            }
        }
        return null;
    }

    // One archive holding one driver script at entry; tar.gz or zip after the file name.
    static IResult Archive(string fileName, string entry)
    {
        var script = entry.StartsWith("geckodriver") ? GeckoScript : ChromiumWrapper;
        var buffer = new MemoryStream();
        var tarGz = fileName.EndsWith(".tar.gz");
        if (tarGz)
        {
            using var gzip = new GZipStream(buffer, CompressionLevel.Optimal, leaveOpen: true);
            using var tar = new TarWriter(gzip);
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, entry)
                { Mode = (UnixFileMode)Mode755, DataStream = new MemoryStream(script) });
        }
        else
        {
            using var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true);
            var zipEntry = zip.CreateEntry(entry);
            zipEntry.ExternalAttributes = (0x8000 | Mode755) << 16; // regular file, rwxr-xr-x
            using var stream = zipEntry.Open();
            stream.Write(script);
        }
        return Results.File(buffer.ToArray(), tarGz ? "application/gzip" : "application/zip", fileName);
    }
}
