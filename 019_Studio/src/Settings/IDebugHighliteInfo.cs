namespace Studio.Settings;

/// <summary>
/// Whether, and for how long, the element a step acts on is highlighted while a script is
/// debugged. The names keep the spelling of the settings screen.
/// </summary>
public interface IDebugHighliteInfo
{
    /// <summary>
    /// True to highlight the element of each step while debugging.
    /// </summary>
    bool EnableHighliteOnDebug { get; }

    /// <summary>
    /// How long a highlight stays, in milliseconds.
    /// </summary>
    int HighlitingMilleconds { get; }
}
