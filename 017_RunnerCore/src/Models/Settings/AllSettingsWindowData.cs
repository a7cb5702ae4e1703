namespace Runner.Core.Models.Settings;

/// <summary>
/// What the settings dialog gets and gives back: the editable settings and read-only facts to
/// show beside them. The dialog returns its edits in a new <see cref="SettingsModel"/>, so the
/// caller can compare it with the one it passed.
/// </summary>
public sealed class AllSettingsWindowData
{
    public SettingsModel SettingsModel { get; set; } = new();

    public DisplayedInformation DisplayedData { get; set; } = new();

    /// <summary>
    /// Facts the dialog shows but does not change.
    /// </summary>
    public sealed class DisplayedInformation
    {
        /// <summary>
        /// Whether the local licence check passed.
        /// </summary>
        public bool HaveLicense { get; set; }
    }
}
