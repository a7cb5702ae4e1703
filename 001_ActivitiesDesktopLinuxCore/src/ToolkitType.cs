/*
 * Names the UI toolkit kinds, with Unknown as the zero default.
 */
namespace Activities.Desktop.Linux.Core
{
    public enum ToolkitType
    {
        Unknown = 0,
        Qt = 1,
        Gtk3 = 2,
        Gtk4 = 3,
    }
}
