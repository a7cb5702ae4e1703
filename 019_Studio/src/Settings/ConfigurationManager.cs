using EvvivioRpa.Paths.Helpers;

namespace ConfigProvider.Web;

/// <summary>Where the web steps' browser drivers are kept.</summary>
public static class ConfigurationManager
{
    /// <summary>The folder the drivers are installed into, which the web steps read them from.</summary>
    public static string PlaywrigthtBinariesDir => AppDirectories.PathToWebDriver;
}
