using System.ComponentModel.DataAnnotations;

namespace BR.Engine.Enums;

/// <summary>
/// The level of the messages written to the log while a script runs, chosen on the settings screen
/// as the log level. It lives in the engine's enum namespace because the settings screen finds it
/// through <c>using BR.Engine.Enums;</c>. The settings screen lists the members by their display
/// names.
/// </summary>
public enum StatusLog
{
    /// <summary>
    /// Every step that runs is logged, with the errors.
    /// </summary>
    [Display(Name = "All steps")]
    All,

    /// <summary>
    /// Only the errors are logged.
    /// </summary>
    [Display(Name = "Errors only")]
    Errors,

    /// <summary>
    /// Nothing is logged.
    /// </summary>
    [Display(Name = "Off")]
    Off,
}
