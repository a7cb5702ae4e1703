/*
 * Finds the Yandex driver download by asking the GitHub API for the releases of
 * yandex/YandexDriver and picking an asset URL that ends with the current OS suffix plus ".zip".
 * The request runs lazily, at most once per instance, on the first URL lookup, and that lookup
 * blocks until the response arrives. The 32-bit and 64-bit lookups return the same URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using PluginInstaller.GithubModel;
using PluginInstaller.Services;
using Newtonsoft.Json;


namespace PluginInstaller.InstallableExtension.SeleniumExtensionProvider
{
    public class SeleniumYandexExtensionProvider : SeleniumExtensionProviderBase
    {
        /// <summary>
        /// Set inside the lazy fetch, so it stays null until the first lookup.
        /// </summary>
        private string _assemblyUserAgent;

        /// <summary>
        /// Holds a single Task, so the releases are downloaded once per instance. A faulted task
        /// stays cached, and every later lookup rethrows the same failure.
        /// </summary>
        private readonly Lazy<Task<List<GithubRelease>>> LatestReleasePack;

        public SeleniumYandexExtensionProvider()
        {
            LatestReleasePack = new Lazy<Task<List<GithubRelease>>>(async () =>
            {
                // Sets the protocol for the whole process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var assemblyVersion = typeof(SeleniumYandexExtensionProvider).Assembly.GetName().Version;
                _assemblyUserAgent = $"WebDriverManager.Net/{assemblyVersion}";

                string response;
                using (var client = new WebClient())
                {
                    // GitHub's REST API expects a User-Agent header, and the Accept header selects
                    // its v3 JSON format.
                    client.Headers.Add(HttpRequestHeader.Accept, "application/vnd.github.v3+json");
                    client.Headers.Add(HttpRequestHeader.UserAgent, _assemblyUserAgent);
                    response = await client.DownloadStringTaskAsync($"{DriverSources.GitHubApi}/repos/yandex/YandexDriver/releases");
                }

                return JsonConvert.DeserializeObject<List<GithubRelease>>(response);
            });
        }
    

        /// <summary>
        /// Runs once before the first instance is created, so TLS 1.2 is set even before any fetch.
        /// </summary>
        static SeleniumYandexExtensionProvider()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override string GetUrl32()
        {
            // On Linux the suffix is "linux.zip", so the first URL ending that way wins, in
            // release then asset order. An empty string means no asset matched. An unsupported OS
            // throws before any download starts.
            var osName = GetOSName() + ".zip";
            foreach (var downloadLink in EnumerateDownloadLinks())
            {
                if (downloadLink.EndsWith(osName))
                {
                    return downloadLink;
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Returns the same asset whatever the bitness.
        /// </summary>
        public override string GetUrl64()
        {
            return GetUrl32();
        }
        
        /// <summary>
        /// driver name
        /// </summary>
        /// <returns></returns>
        protected override string GetName()
        {
            return "Yandex";
        }
        
        /// <summary>
        /// driver exe name
        /// </summary>
        /// <returns></returns>
        protected override string GetBinaryName()
        {
            // Only Windows adds the .exe extension.
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "yandexdriver.exe" : "yandexdriver";
        }

        protected override string GetMatchingBrowserVersion()
        {
            throw new NotImplementedException();
        }

        private IEnumerable<string> EnumerateDownloadLinks()
        {
            // Result blocks the calling thread until the download finishes. Download or parse
            // errors surface here wrapped in an AggregateException.
            return LatestReleasePack.Value.Result
                .SelectMany(x => x.Assets)
                .Select(x => x.BrowserDownloadUrl);
        }

        /// <summary>
        /// Checks Windows, Linux and macOS in that order. Any other platform throws
        /// PlatformNotSupportedException.
        /// </summary>
        private static string GetOSName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return "win";
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return "linux";
            }


            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return "mac";
            }
            throw new PlatformNotSupportedException();

        }
    }
        
}
