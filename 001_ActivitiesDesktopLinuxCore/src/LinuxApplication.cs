/*
 * Builds a description of a running Linux application from its accessibility bus name, root object
 * path, process id and X11 window. CreateAsync asks the application over D-Bus for its toolkit
 * name and version, then classifies the toolkit. It then calls the private constructor, which
 * wraps the root path as the accessible root object.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using EVVIVIO.X11;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;

[SupportedOSPlatform("linux")]
public class LinuxApplication
{
    internal Connection Connection { get; }
    internal string BusName { get; }
    internal ObjectPath RootPath { get; }
    internal uint Pid { get; }
    internal Window XWindow { get; }
    internal IAccessible RootAccessible { get; }
    internal ToolkitType Toolkit { get; }

    private LinuxApplication((string BusName, ObjectPath RootPath) appPath, uint pid, Window xWindow,
        Connection connection, ToolkitType toolkit)
    {
        Connection = connection;
        BusName = appPath.BusName;
        RootPath = appPath.RootPath;
        Pid = pid;
        XWindow = xWindow;
        Toolkit = toolkit;
        // A second bus wrapper is built here for the accessible root, separate from the one
        // CreateAsync used for its queries.
        RootAccessible = new Accessible(new AccessibilityBusConnection(connection, BusName), RootPath);
    }

    internal static async Task<LinuxApplication?> CreateAsync((string BusName, ObjectPath RootPath) appPath,
        uint pid, Window xWindow, Connection connection)
    {
        // A zero pid or a default window returns null before any D-Bus call is made.
        if (pid == 0 || xWindow == default)
        {
            return null;
        }

        var applicationContainer = new AccessibilityBusConnection(connection, appPath.BusName);
        var appProxy = new Application(applicationContainer, appPath.RootPath);

        var toolkitName = await appProxy.GetToolkitNameAsync().ConfigureAwait(false);
        var version = await appProxy.GetVersionAsync().ConfigureAwait(false);
        // Version.Parse throws on a malformed version string, so creation fails instead of falling
        // back to Unknown. The version is not parsed when the toolkit name is empty.
        var toolkit = string.IsNullOrEmpty(toolkitName)
            ? ToolkitType.Unknown
            : ParseToolkit(toolkitName, Version.Parse(version));

        return new LinuxApplication(appPath, pid, xWindow, connection, toolkit);
    }

    private static ToolkitType ParseToolkit(string toolkitName, Version version)
    {
        // This repeats the caller's empty-name check, so a direct call with an empty name also
        // gets Unknown.
        if (string.IsNullOrEmpty(toolkitName))
        {
            return ToolkitType.Unknown;
        }

        // Matching lowercases the name and searches for substrings, so "GTK" and "libgtk" both
        // match "gtk".
        var tkName = toolkitName.ToLowerInvariant();
        if (tkName.Contains("gtk"))
        {
            // Only major versions 3 and 4 map to a GTK type. Any other GTK version falls through
            // to the Qt check and returns Unknown unless the name also contains "qt".
            switch (version.Major)
            {
                case 3:
                    return ToolkitType.Gtk3;
                case 4:
                    return ToolkitType.Gtk4;
            }
        }

        if (tkName.Contains("qt"))
        {
            return ToolkitType.Qt;
        }

        return ToolkitType.Unknown;
    }

    /// <summary>
    /// The element keeps this application with the path, and the path is not checked here.
    /// </summary>
    internal LinuxUIElement CreateUiElement(ObjectPath path)
    {
        return new LinuxUIElement(this, path);
    }
}
