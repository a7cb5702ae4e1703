using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// Whether the NuGet packages an activity needs are added to the project when the activity is
/// used. The settings screen lists the members by their display names.
/// </summary>
public enum AddNugetOnActivityUseMode
{
    /// <summary>
    /// The packages are added without asking.
    /// </summary>
    [Display(Name = "Always")]
    Always,

    /// <summary>
    /// The user is asked before the packages are added.
    /// </summary>
    [Display(Name = "Ask")]
    Ask,

    /// <summary>
    /// The packages are not added; the user adds them.
    /// </summary>
    [Display(Name = "Never")]
    Never,
}
