using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// How the values in a step's text are shown in the list view of a script.
/// </summary>
public enum StringsDisplayMode
{
    /// <summary>
    /// Values are shortened to 40 characters.
    /// </summary>
    [Display(Name = "Optimal")]
    Optimal,

    /// <summary>
    /// Values are shown whole; the step's text block is hidden in this mode.
    /// </summary>
    [Display(Name = "Full")]
    Full,

    /// <summary>
    /// Names of constants are shown in place of their values; the comment settings are locked.
    /// </summary>
    [Display(Name = "Constant names preferred")]
    ConstantNamePreferred,
}
