/*
 * System.Text.Json shapes for a Chrome preferences document, reading only the extensions section's
 * external_uninstalls array as untyped objects.
 */
using System.Text.Json.Serialization;

namespace PluginInstaller.InstallableExtension.ChromePreference
{
    public class RootObject
    {
        [JsonPropertyName("extensions")]
        public Extensions Extensions { get; set; }
    }

    public class Extensions
    {
        [JsonPropertyName("external_uninstalls")]
        public object[] ExternalUninstalls { get; set; }
    }
}
