using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// How a script document shows its steps: as a list of text lines, or as a flowchart. Callers
/// also name the two values Tree, View3 and Workflow, View5; those names are aliases given by
/// <see cref="ScriptViewVariantAliases"/>, so that the settings screen lists only two choices.
/// </summary>
public enum ScriptViewVariant
{
    /// <summary>
    /// The steps as lines of text in a tree (the ":strings" look of the steps view).
    /// </summary>
    [Display(Name = "List")]
    List,

    /// <summary>
    /// The steps as a flowchart.
    /// </summary>
    [Display(Name = "Flowchart")]
    Flowchart,
}

/// <summary>
/// Other names of the <see cref="ScriptViewVariant"/> values, used as
/// <c>ScriptViewVariant.Tree</c> and the like. They are properties rather than enum members, so
/// they are not constants (they can't stand in a <c>case</c> label or an <c>is</c> pattern), and
/// they don't show up as extra entries when the enum's members are listed.
/// </summary>
public static class ScriptViewVariantAliases
{
    extension(ScriptViewVariant)
    {
        /// <summary>
        /// The list of steps, by the name of the tree control that shows it.
        /// </summary>
        public static ScriptViewVariant Tree => ScriptViewVariant.List;

        /// <summary>
        /// The list of steps, by its old settings name.
        /// </summary>
        public static ScriptViewVariant View3 => ScriptViewVariant.List;

        /// <summary>
        /// The flowchart, by the name of its look (":workflow").
        /// </summary>
        public static ScriptViewVariant Workflow => ScriptViewVariant.Flowchart;

        /// <summary>
        /// The flowchart, by its old settings name.
        /// </summary>
        public static ScriptViewVariant View5 => ScriptViewVariant.Flowchart;
    }
}
