using System.Diagnostics;

namespace Studio.Helpers;

/// <summary>Opens an address in the user's browser.</summary>
internal static class OpenLinkHelper
{
    internal static void Open(string url)
    {
        var start = OperatingSystem.IsLinux()
            ? new ProcessStartInfo("xdg-open") { ArgumentList = { url } }
            : new ProcessStartInfo(url) { UseShellExecute = true };
        Process.Start(start);
    }
}
