using System.IO.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Runner.Core.Models.Settings;

namespace Runner.Core.Settings;

/// <summary>
/// Keeps the settings as JSON in settings.json of the Runner's per-user data folder: the folder
/// named by the setting EVVIVIO_RUNNER_DATA_DIR, else EvvivioRpa/Runner under the local
/// application data folder.
/// </summary>
public sealed class Settings : ISettings
{
    #region Constants

    private const string DataDirectoryVariable = "EVVIVIO_RUNNER_DATA_DIR";
    private const string SettingsFilename = "settings.json";

    #endregion

    #region Private fields

    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new StringEnumConverter() }
    };

    private readonly IFileSystem _fileSystem;

    #endregion

    #region Constructor

    public Settings(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The stored settings. A missing or unreadable file gives the defaults, and a value missing
    /// from the file keeps its default. Safe to block on (the main window's view model does).
    /// </summary>
    public async Task<SettingsModel> ReadSettingsAsync()
    {
        var settingsFilePath = GetSettingsFilePath();
        if (!_fileSystem.File.Exists(settingsFilePath))
        {
            return new SettingsModel();
        }

        try
        {
            return JsonConvert.DeserializeObject<SettingsModel>(
                       await _fileSystem.File.ReadAllTextAsync(settingsFilePath).ConfigureAwait(false), JsonSettings)
                   ?? new SettingsModel();
        }
        catch (JsonException)
        {
            // A damaged file must not keep the Runner from starting; the next write replaces it.
            return new SettingsModel();
        }
    }

    /// <summary>
    /// Writes the settings file, creating the data folder when it is missing.
    /// </summary>
    public async Task WriteSettingsAsync(SettingsModel settingsModel)
    {
        ArgumentNullException.ThrowIfNull(settingsModel);

        var settingsFilePath = GetSettingsFilePath();
        _fileSystem.Directory.CreateDirectory(_fileSystem.Path.GetDirectoryName(settingsFilePath)!);

        await _fileSystem.File.WriteAllTextAsync(settingsFilePath, JsonConvert.SerializeObject(settingsModel, JsonSettings))
            .ConfigureAwait(false);
    }

    #endregion

    #region Private methods

    private string GetSettingsFilePath()
    {
        var dataDirectory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
        if (string.IsNullOrWhiteSpace(dataDirectory))
        {
            dataDirectory = _fileSystem.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvvivioRpa", "Runner");
        }

        return _fileSystem.Path.Combine(dataDirectory, SettingsFilename);
    }

    #endregion
}
