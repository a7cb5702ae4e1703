using System.Runtime.InteropServices;

namespace Studio.Core;

/// <summary>
/// The operating system the Studio runs on.
/// </summary>
internal static class PlatformHelper
{
    /// <summary>
    /// Whether the Studio runs on Windows.
    /// </summary>
    internal static bool IsWindows => OperatingSystem.IsWindows();

    /// <summary>
    /// Whether the Studio runs on Linux.
    /// </summary>
    internal static bool IsLinux => OperatingSystem.IsLinux();

    /// <summary>
    /// A readable name of the operating system, for messages: "Windows", "Linux", "macOS",
    /// "FreeBSD", or else the description the runtime gives.
    /// </summary>
    internal static string CurrentPlatform
    {
        get
        {
            if (OperatingSystem.IsWindows())
            {
                return "Windows";
            }

            if (OperatingSystem.IsLinux())
            {
                return "Linux";
            }

            if (OperatingSystem.IsMacOS())
            {
                return "macOS";
            }

            if (OperatingSystem.IsFreeBSD())
            {
                return "FreeBSD";
            }

            return RuntimeInformation.OSDescription;
        }
    }
}
