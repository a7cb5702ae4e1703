namespace Studio.Settings;

/// <summary>
/// The Studio settings that views and the start-up read through the service locator.
/// </summary>
public interface IApplicationSettings
{
    /// <summary>
    /// The language of the user interface; its value is a Windows culture identifier.
    /// </summary>
    Language Language { get; }

    /// <summary>
    /// The colour theme of the Studio.
    /// </summary>
    AppTheme AppTheme { get; }

    /// <summary>
    /// How comment steps are shown in the list view of a script.
    /// </summary>
    CommentsDisplayMode CommentsDisplayMode { get; }

    /// <summary>
    /// The number of lines a comment may have before it gets a collapse toggle. The name keeps the
    /// spelling its callers use.
    /// </summary>
    int CommentsHeigth { get; }

    /// <summary>
    /// Raised after the settings are saved, so that views can read the values again.
    /// </summary>
    event EventHandler? SettingsUpdated;
}
