/*
 * Newtonsoft.Json data classes for two downloaded JSON documents: a GitHub release list, where
 * each release carries assets with browser download URLs, and a Chrome version manifest listing
 * versions, revisions and per-platform chromedriver URLs. Each property is bound to its JSON key
 * by attribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PluginInstaller.GithubModel
{
    internal sealed class GithubAsset
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("browser_download_url")]
        public string BrowserDownloadUrl { get; set; }
    }
    internal sealed class GithubRelease
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("assets")]
        public GithubAsset[] Assets { get; set; }
    }

    internal sealed class GithubChromeChromedriver
    {
        [JsonProperty("platform")]
        public string Platform { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    internal sealed class GithubChromeDownloads
    {
        /// <summary>
        /// Starts as an empty list, so it stays non-null when the key is absent from the JSON.
        /// </summary>
        [JsonProperty("chromedriver")]
        public List<GithubChromeChromedriver> Chromedriver { get; set; } = new List<GithubChromeChromedriver>();
    }

    internal sealed class GithubChromeVersion
    {
        [JsonProperty("version")]
        public string ChromeVersion { get; set; }
        [JsonProperty("revision")]
        public string Revision { get; set; }
        [JsonProperty("downloads")]
        public GithubChromeDownloads Downloads { get; set; }
        /// <summary>
        /// Takes the text before the first dot, so "120.0.6099.109" gives "120". A null
        /// ChromeVersion throws here.
        /// </summary>
        public string ChromeMilestone
        {
            get { return ChromeVersion.Split('.')[0]; }
        }
    }
    internal sealed class GithubChromeRoot
    {
        [JsonProperty("versions")]
        public List<GithubChromeVersion> Versions { get; set; }
    }
}
