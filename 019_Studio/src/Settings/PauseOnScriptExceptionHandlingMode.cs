using System.ComponentModel.DataAnnotations;

namespace BR.Engine.Enums;

/// <summary>
/// Whether a debugged script also pauses on errors that the script handles itself. It lives in the
/// engine's enum namespace because the settings screen finds it through
/// <c>using BR.Engine.Enums;</c>. The settings screen lists the members by their display names,
/// and locks the choice while <see cref="PauseOnScriptExceptionMode.ToDoOnException"/> is chosen.
/// </summary>
public enum PauseOnScriptExceptionHandlingMode
{
    /// <summary>
    /// Errors that the script handles do not pause it.
    /// </summary>
    [Display(Name = "Do not pause")]
    DoNotPause,

    /// <summary>
    /// Errors that the script handles pause it too.
    /// </summary>
    [Display(Name = "Pause")]
    Pause,
}
