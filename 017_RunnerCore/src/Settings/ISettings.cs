using Runner.Core.Models.Settings;

namespace Runner.Core.Settings;

/// <summary>
/// Reads and writes the user's Runner settings.
/// </summary>
public interface ISettings
{
    /// <summary>
    /// The stored settings, or the defaults when none are stored.
    /// </summary>
    Task<SettingsModel> ReadSettingsAsync();

    /// <summary>
    /// Stores the settings, replacing those stored before.
    /// </summary>
    Task WriteSettingsAsync(SettingsModel settingsModel);
}
