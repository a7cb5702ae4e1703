using System.ComponentModel.DataAnnotations;

namespace BR.Engine.Enums;

/// <summary>
/// Whether a debugged script pauses when one of its steps throws. It lives in the engine's enum
/// namespace because the settings screen finds it through <c>using BR.Engine.Enums;</c>.
/// </summary>
public enum PauseOnScriptExceptionMode
{
    /// <summary>
    /// The script does not pause; it does what it says to do on an error. The settings screen
    /// locks the <see cref="PauseOnScriptExceptionHandlingMode"/> choice in this mode.
    /// </summary>
    [Display(Name = "Do not pause")]
    ToDoOnException,
}
