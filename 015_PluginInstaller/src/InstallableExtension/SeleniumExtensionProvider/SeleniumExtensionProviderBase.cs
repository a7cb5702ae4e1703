/*
 * Installs a Selenium web driver for one browser. Each subclass supplies download addresses for
 * 32-bit and 64-bit systems, a display name and the binary's file name. The base class picks an
 * address by the operating system's architecture and downloads the archive into memory. It then
 * takes out the entry whose file name matches the binary, writes it to the web driver folder and
 * records the address in a .source file beside it. IsUpdateAvailableAsync compares that recorded
 * address with the one published now, so any change in the download link counts as a newer driver.
 * The addresses are looked up in GitHub releases, in the Chrome for Testing list or in the Edge
 * driver storage.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.InteropServices;
using EvvivioRpa.Paths.Helpers;
using Newtonsoft.Json;
using PluginInstaller.GithubModel;
using PluginInstaller.Resources;
using PluginInstaller.Services;

namespace PluginInstaller.InstallableExtension.SeleniumExtensionProvider
{
    /// <summary>
    /// Installs a Selenium web driver: downloads the archive its subclass names for this system,
    /// takes the driver binary out of it and puts it in the folder the web steps take drivers from.
    /// </summary>
    public abstract class SeleniumExtensionProviderBase : ExtensionProvider
    {
        /// <summary>
        /// Address of the driver archive for a 32-bit x86 system. An empty string means nothing is
        /// published, and the install turns that into a not-published result.
        /// </summary>
        public abstract string GetUrl32();

        public abstract string GetUrl64();

        /// <summary>Driver name.</summary>
        protected abstract string GetName();

        /// <summary>Driver file name.</summary>
        protected abstract string GetBinaryName();

        /// <summary>The version of the installed browser the driver must fit; not every driver needs it.</summary>
        protected abstract string GetMatchingBrowserVersion();

        /// <summary>
        /// Full path of the installed driver; the install check, the update check and Uninstall all
        /// go by this file.
        /// </summary>
        public string DriverPath => Path.Combine(AppDirectories.PathToWebDriver, GetBinaryName());

        public override string Description => string.Format(Messages.Driver_Description, AppDirectories.PathToWebDriver);

        /// <summary>Beside the driver: the address it was downloaded from, to tell a newer one.</summary>
        private string SourcePath => DriverPath + ".source";

        /// <summary>
        /// The file only has to exist, so a driver that does not fit the browser still counts as
        /// installed.
        /// </summary>
        public override Task<bool> IsInstalledAsync() => Task.FromResult(FileSystem.File.Exists(DriverPath));

        /// <summary>Whether the installed driver came from another address than the one now published.</summary>
        public async Task<bool> IsUpdateAvailableAsync()
            => FileSystem.File.Exists(DriverPath) && await Task.Run(GetUrl) is { Length: > 0 } url
               && (!FileSystem.File.Exists(SourcePath) || FileSystem.File.ReadAllText(SourcePath) != url);

        /// <summary>
        /// Deletes the .source record too, so a later install starts with no stored address.
        /// </summary>
        public void Uninstall()
        {
            FileSystem.File.Delete(DriverPath);
            FileSystem.File.Delete(SourcePath);
        }

        /// <summary>
        /// Only a 32-bit x86 operating system gets the 32-bit link. x64 and Arm64 both go to
        /// GetUrl64, where a subclass may pick an Arm build itself, as the Chrome one does on
        /// macOS.
        /// </summary>
        private string GetUrl() => RuntimeInformation.OSArchitecture == Architecture.X86 ? GetUrl32() : GetUrl64();

        public override async Task<InstallationResult> TryInstallExtensionAsync()
        {
            try
            {
                // The links may block on the network, so they are looked up off the caller's thread.
                var url = await Task.Run(GetUrl);
                // Subclasses return an empty string rather than throwing when no link fits this
                // platform or version.
                if (string.IsNullOrEmpty(url))
                    return new InstallationResult(false, string.Format(Messages.Driver_NotPublished, GetName()), Caption);

                using var http = new HttpClient();
                // The whole archive is held in memory, and extraction works on these bytes.
                var archive = await http.GetByteArrayAsync(url);
                // The address decides the archive format: an address ending in .tar.gz is read as
                // tar, and anything else as zip.
                var driver = ExtractDriver(archive, url);

                FileSystem.Directory.CreateDirectory(AppDirectories.PathToWebDriver);
                // The binary is written before the .source file. If this write fails, the old
                // address stays, and the update check keeps reporting a difference.
                FileSystem.File.WriteAllBytes(DriverPath, driver);
                FileSystem.File.WriteAllText(SourcePath, url);
                if (!OperatingSystem.IsWindows())
                {
                    // A file written from bytes is not executable by default, so it is given
                    // rwxr-xr-x before anything tries to start it.
                    FileSystem.File.SetUnixFileMode(DriverPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute
                                                                | UnixFileMode.GroupRead | UnixFileMode.GroupExecute
                                                                | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
                }

                return new InstallationResult(true, string.Format(Messages.Driver_Installed, GetName(), AppDirectories.PathToWebDriver), Caption);
            }
            catch (Exception e) when (e is HttpRequestException or IOException or InvalidDataException or JsonException or UnauthorizedAccessException)
            {
                // These cover failures in the download, the archive, the release JSON and file
                // writing; other exceptions reach the caller.
                return Failure(e);
            }
        }

        /// <summary>The driver binary from a .zip or .tar.gz archive, wherever it lies in it.</summary>
        private byte[] ExtractDriver(byte[] archive, string url)
        {
            using var input = new MemoryStream(archive);
            using var output = new MemoryStream();
            // The comparison ignores case, so an address ending in .TAR.GZ also takes the tar
            // branch.
            if (url.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
            {
                // The gzip stream is read through directly, and entries come one at a time without
                // unpacking the whole archive.
                using var tar = new TarReader(new GZipStream(input, CompressionMode.Decompress));
                while (tar.GetNextEntry() is { } entry)
                {
                    // Only the file name is compared, so the binary may sit in any folder of the
                    // archive, and the first match wins. Entries without data, such as
                    // directories, are skipped.
                    if (Path.GetFileName(entry.Name) == GetBinaryName() && entry.DataStream != null)
                    {
                        entry.DataStream.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
            else
            {
                using var zip = new ZipArchive(input);
                // ZipArchiveEntry.Name is the part after the last slash, so entries in nested
                // folders match as well.
                var entry = zip.Entries.FirstOrDefault(e => e.Name == GetBinaryName());
                if (entry != null)
                {
                    using var data = entry.Open();
                    data.CopyTo(output);
                    return output.ToArray();
                }
            }

            // Reached when no entry matches; TryInstallExtensionAsync turns this exception type
            // into a failure result.
            throw new InvalidDataException($"{GetBinaryName()} is not in {url}.");
        }

        /// <summary>The releases of a GitHub repository, newest first.</summary>
        private protected static async Task<List<GithubRelease>> GetGithubReleasesAsync(string repository)
        {
            using var http = new HttpClient();
            // GitHub's API rejects requests that carry no User-Agent.
            http.DefaultRequestHeaders.UserAgent.ParseAdd("PluginInstaller");
            // Asks for the v3 media type of the releases API.
            http.DefaultRequestHeaders.Accept.ParseAdd("application/vnd.github.v3+json");
            // FindGithubAsset waits on this task synchronously. ConfigureAwait(false) keeps the
            // continuation from needing a captured context that is blocked by that wait.
            var answer = await http.GetStringAsync($"{DriverSources.GitHubApi}/repos/{repository}/releases").ConfigureAwait(false);
            // A null result becomes an empty list, and FindGithubAsset then returns an empty
            // address.
            return JsonConvert.DeserializeObject<List<GithubRelease>>(answer) ?? [];
        }

        /// <summary>The first asset link, newest release first, whose name ends with the suffix.</summary>
        private protected static string FindGithubAsset(string repository, string suffix)
            => GetGithubReleasesAsync(repository).GetAwaiter().GetResult()
                   .SelectMany(r => r.Assets)
                   .FirstOrDefault(a => a.Name.EndsWith(suffix, StringComparison.Ordinal))
                   ?.BrowserDownloadUrl ?? string.Empty;

        /// <summary>
        /// Adds .exe only on Windows, so one base name matches the archive entry on every system.
        /// </summary>
        private protected static string ExecutableName(string name) => OperatingSystem.IsWindows() ? name + ".exe" : name;
    }

    /// <summary>The driver of the browser's own major version from the Chrome for Testing list, else the newest.</summary>
    public class SeleniumChromeExtensionProvider : SeleniumExtensionProviderBase
    {
        /// <summary>
        /// On a 32-bit x86 system the lookup asks for win32 on Windows and for the 64-bit platform
        /// name elsewhere.
        /// </summary>
        public override string GetUrl32() => FindUrl(OperatingSystem.IsWindows() ? "win32" : Platform64);

        public override string GetUrl64() => FindUrl(Platform64);

        protected override string GetName() => "Chrome";

        protected override string GetBinaryName() => ExecutableName("chromedriver");

        /// <summary>The major version of the installed browser, or empty when none answers.</summary>
        protected override string GetMatchingBrowserVersion()
        {
            // Windows tries one command. Elsewhere chromium is tried before google-chrome, and the
            // first one that prints a version decides.
            foreach (var browser in OperatingSystem.IsWindows() ? ["chrome"] : new[] { "chromium", "google-chrome" })
            {
                try
                {
                    using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(browser, "--version")
                    {
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    })!;
                    // The output is read to the end before WaitForExit, so a full pipe cannot
                    // leave the process waiting.
                    var text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    // The version is the first space-separated word with exactly three dots. For
                    // example, "Chromium 120.0.6099.109 snap" gives 120.0.6099.109, and its major
                    // part "120" is returned.
                    var version = text.Split(' ').FirstOrDefault(part => part.Count(c => c == '.') == 3);
                    if (version != null)
                        return version.Split('.')[0];
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }

            // Reached when no command starts, since Win32Exception is swallowed per command, or
            // when none prints a dotted version; FindUrl then uses the last entry of the list.
            return string.Empty;
        }

        /// <summary>
        /// Only macOS is split by CPU; Windows and Linux always use their 64-bit name.
        /// </summary>
        private static string Platform64
            => OperatingSystem.IsWindows() ? "win64"
               : OperatingSystem.IsMacOS() ? (RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "mac-arm64" : "mac-x64")
               : "linux64";

        private string FindUrl(string platform)
        {
            using var http = new HttpClient();
            var answer = http.GetStringAsync($"{DriverSources.ChromeForTesting}/known-good-versions-with-downloads.json").GetAwaiter().GetResult();
            // Only versions that offer a chromedriver for this platform are kept, so both picks
            // below are sure to find a download.
            var versions = (JsonConvert.DeserializeObject<GithubChromeRoot>(answer)?.Versions ?? [])
                           .Where(v => v.Downloads?.Chromedriver.Any(d => d.Platform == platform) == true)
                           .ToList();
            var milestone = GetMatchingBrowserVersion();
            // For example, milestone "120" picks the last listed 120 build with a driver for this
            // platform. When no version has that milestone, the last entry of the whole filtered
            // list is used.
            var version = versions.LastOrDefault(v => v.ChromeMilestone == milestone) ?? versions.LastOrDefault();
            // An empty filtered list gives an empty address.
            return version?.Downloads.Chromedriver.First(d => d.Platform == platform).Url ?? string.Empty;
        }
    }

    public class SeleniumFirefoxExtensionProvider : SeleniumExtensionProviderBase
    {
        /// <summary>
        /// Both sizes use the same repository and differ only in the suffix, which is matched at
        /// the end of the asset name across all releases.
        /// </summary>
        public override string GetUrl32() => FindGithubAsset("mozilla/geckodriver", OperatingSystem.IsWindows() ? "win32.zip" : Suffix64);

        public override string GetUrl64() => FindGithubAsset("mozilla/geckodriver", Suffix64);

        protected override string GetName() => "Firefox";

        protected override string GetBinaryName() => ExecutableName("geckodriver");

        /// <summary>Every geckodriver serves the current Firefox releases.</summary>
        protected override string GetMatchingBrowserVersion() => string.Empty;

        /// <summary>
        /// The Linux and macOS assets end in .tar.gz, so ExtractDriver unpacks them through its tar
        /// branch.
        /// </summary>
        private static string Suffix64 => OperatingSystem.IsWindows() ? "win64.zip" : OperatingSystem.IsMacOS() ? "macos.tar.gz" : "linux64.tar.gz";
    }

    public class SeleniumOperaExtensionProvider : SeleniumExtensionProviderBase
    {
        public override string GetUrl32() => FindGithubAsset("operasoftware/operachromiumdriver", OperatingSystem.IsWindows() ? "operadriver_win32.zip" : Asset64);

        public override string GetUrl64() => FindGithubAsset("operasoftware/operachromiumdriver", Asset64);

        protected override string GetName() => "Opera";

        protected override string GetBinaryName() => ExecutableName("operadriver");

        /// <summary>
        /// Empty, because this driver's address is the newest matching asset and no browser version
        /// is consulted.
        /// </summary>
        protected override string GetMatchingBrowserVersion() => string.Empty;

        /// <summary>
        /// Every asset name here ends in .zip, so extraction always takes the zip branch.
        /// </summary>
        private static string Asset64 => OperatingSystem.IsWindows() ? "operadriver_win64.zip" : OperatingSystem.IsMacOS() ? "operadriver_mac64.zip" : "operadriver_linux64.zip";
    }

    /// <summary>The latest stable driver from the Edge driver storage.</summary>
    public class SeleniumEdgeChromiumExtensionProvider : SeleniumExtensionProviderBase
    {
        public override string GetUrl32() => Url(OperatingSystem.IsWindows() ? "win32" : Platform64);

        public override string GetUrl64() => Url(Platform64);

        protected override string GetName() => "Edge";

        protected override string GetBinaryName() => ExecutableName("msedgedriver");

        protected override string GetMatchingBrowserVersion() => string.Empty;

        /// <summary>
        /// Unlike the Chrome provider, the macOS platform name here has no split by CPU.
        /// </summary>
        private static string Platform64 => OperatingSystem.IsWindows() ? "win64" : OperatingSystem.IsMacOS() ? "mac64" : "linux64";

        private static string Url(string platform)
        {
            using var http = new HttpClient();
            // The version file is read as text and trimmed of a byte order mark, spaces and line
            // breaks, so the version can go straight into the path.
            var version = http.GetStringAsync($"{DriverSources.EdgeDriver}/LATEST_STABLE").GetAwaiter().GetResult().Trim('\uFEFF', ' ', '\r', '\n');
            // The address is built, not looked up. The download shows whether this archive exists,
            // and an HTTP error becomes a failure result.
            return $"{DriverSources.EdgeDriver}/{version}/edgedriver_{platform}.zip";
        }
    }
}
