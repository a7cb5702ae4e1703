using Runner.Core.Settings;

namespace Runner.Core.Models.Settings;

/// <summary>
/// The user's Runner settings, as kept in the settings file. A record, so a dialog can edit a copy
/// (<c>with { }</c>) and the caller can tell what changed.
/// </summary>
public sealed record SettingsModel
{
    /// <summary>
    /// Number of history messages a chat loads at once when none is set.
    /// </summary>
    public const int DefaultMessagesPortion = 50;

    public Language Language { get; set; } = Language.English;

    public Theme Theme { get; set; } = Theme.White;

    /// <summary>
    /// What to do when a project being added is already a contact.
    /// </summary>
    public ExistingProjectActionType ExistingProjectActionType { get; set; } = ExistingProjectActionType.Error;

    /// <summary>
    /// After a removal, select the contact selected before (true) or the one that stood above the
    /// removed one (false).
    /// </summary>
    public bool RemoveSelectOrderHistory { get; set; }

    /// <summary>
    /// Number of history messages a chat loads at once.
    /// </summary>
    public int MessagesPortion { get; set; } = DefaultMessagesPortion;
}
