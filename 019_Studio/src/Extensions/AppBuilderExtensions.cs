using Avalonia;
using Avalonia.Dialogs;

namespace Studio.Extensions;

internal static class AppBuilderExtensions
{
    /// <summary>
    /// Chooses the file and folder pickers of the Studio. On Linux the Studio uses Avalonia's
    /// managed pickers, drawn by Avalonia itself, because the platform pickers need a desktop
    /// portal on the session bus or GTK 3, which a bare X server (Xvfb, a minimal window
    /// manager) lacks. Elsewhere the platform pickers stay.
    /// </summary>
    /// <remarks>
    /// The managed pickers are styled by the application theme, so App.axaml must load a theme
    /// that has the ManagedFileChooser template (FluentTheme or SimpleTheme).
    /// </remarks>
    internal static AppBuilder UseCustomFileDialogs(this AppBuilder builder)
    {
        if (OperatingSystem.IsLinux())
        {
            return builder.UseManagedSystemDialogs();
        }

        return builder;
    }
}
