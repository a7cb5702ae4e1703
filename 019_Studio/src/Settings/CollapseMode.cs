using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// When the Studio's window is hidden while a script runs, so that it does not cover the
/// applications the script works with. The settings screen lists the members by their display
/// names.
/// </summary>
public enum CollapseMode
{
    /// <summary>
    /// The window stays where it is.
    /// </summary>
    [Display(Name = "Do not collapse")]
    None,

    /// <summary>
    /// The window is hidden while a script runs, and shown again when it ends.
    /// </summary>
    [Display(Name = "When a script runs")]
    OnRun,

    /// <summary>
    /// The window is hidden while a script runs or is debugged.
    /// </summary>
    [Display(Name = "When a script runs or is debugged")]
    OnRunAndDebug,
}
