using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// How comment steps are shown in the list view of a script.
/// </summary>
public enum CommentsDisplayMode
{
    /// <summary>
    /// Comments are shown expanded, with no collapse toggle. The settings screen lets the comment
    /// height be edited only in this mode.
    /// </summary>
    [Display(Name = "Expanded")]
    New,

    /// <summary>
    /// Comments start collapsed, and a comment longer than the comment height gets a toggle.
    /// </summary>
    [Display(Name = "Collapsible")]
    Toggle,
}
