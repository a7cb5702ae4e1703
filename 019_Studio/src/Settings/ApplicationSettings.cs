using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using BR.Engine.Enums;
using UI.Flowchart;
using UI.Interfaces;

namespace Studio.Settings;

/// <summary>
/// The user's Studio settings, kept as JSON in settings.json of the Studio's per-user data folder:
/// the folder named by the environment variable EVVIVIO_STUDIO_DATA_DIR, else EvvivioRpa/Studio
/// under the local application data folder. One instance is loaded at start-up
/// (<see cref="TryLoad"/>) and is both <see cref="Default"/> and the instance the services resolve.
/// The settings screen changes the properties and then calls <see cref="Save"/>, which raises
/// <see cref="SettingsUpdated"/>; only <see cref="StringsDisplayMode"/> reports its changes as
/// they happen, because a binding watches it.
/// </summary>
public sealed class ApplicationSettings : IApplicationSettings, IUiSettings, IDebugHighliteInfo, INotifyPropertyChanged
{
    #region Constants

    private const string DataDirectoryVariable = "EVVIVIO_STUDIO_DATA_DIR";
    private const string SettingsFilename = "settings.json";

    private const Language DefaultLanguage = Language.ENGLISH;
    private const AppTheme DefaultAppTheme = AppTheme.Light;

    #endregion

    #region Private fields

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        // Enums are written by name. Numbers are still read (and written for a value that has no
        // name), since some setting enums have no members yet.
        Converters = { new JsonStringEnumConverter() },
    };

    private static ApplicationSettings? _default;

    private StringsDisplayMode _stringsDisplayMode = StringsDisplayMode.Optimal;

    #endregion

    #region Events

    /// <summary>
    /// Raised after <see cref="Save"/>, so that views can read the values again.
    /// </summary>
    public event EventHandler? SettingsUpdated;

    /// <summary>
    /// Raised when <see cref="StringsDisplayMode"/> changes, and by
    /// <see cref="RaiseStringsDisplayModeChanged"/>.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// The instance loaded by the last <see cref="TryLoad"/>. Read before any load, it loads the
    /// settings file itself; a later <see cref="TryLoad"/> replaces it, so the start-up loads once,
    /// before any view reads it.
    /// </summary>
    public static ApplicationSettings Default
    {
        get
        {
            if (_default is null)
            {
                TryLoad(out var settings);
                return settings;
            }

            return _default;
        }
    }

    /// <summary>
    /// The language of the user interface; its value is a Windows culture identifier. A change
    /// takes effect at the next start.
    /// </summary>
    public Language Language { get; set; } = DefaultLanguage;

    /// <summary>
    /// The colour theme of the Studio.
    /// </summary>
    public AppTheme AppTheme { get; set; } = DefaultAppTheme;

    /// <summary>
    /// The level of the messages written to the log while a script runs.
    /// </summary>
    public StatusLog StatusLog { get; set; }

    /// <summary>
    /// Whether the log is cleared on each run.
    /// </summary>
    public LogClearingMode LogClearingMode { get; set; } = LogClearingMode.TurnOn;

    /// <summary>
    /// Whether the NuGet packages an activity needs are added when the activity is used.
    /// </summary>
    public AddNugetOnActivityUseMode AddNugetOnActivityUseMode { get; set; }

    /// <summary>
    /// True to save changed documents every <see cref="AutoSaveIntervalSeconds"/>.
    /// </summary>
    public bool EnableAutoSave { get; set; }

    /// <summary>
    /// The interval of the automatic saving, in seconds.
    /// </summary>
    public int AutoSaveIntervalSeconds { get; set; } = 60;

    /// <summary>
    /// True to analyse the project for errors automatically.
    /// </summary>
    public bool EnableAutoProjectAnalysis { get; set; } = true;

    /// <summary>
    /// How a script document shows its steps.
    /// </summary>
    public ScriptViewVariant ScriptViewVariant { get; set; } = ScriptViewVariant.List;

    /// <summary>
    /// How the values in a step's text are shown in the list view. Changes are reported through
    /// <see cref="PropertyChanged"/>, since each step's text block binds to it.
    /// </summary>
    public StringsDisplayMode StringsDisplayMode
    {
        get => _stringsDisplayMode;
        set
        {
            if (_stringsDisplayMode == value)
            {
                return;
            }

            _stringsDisplayMode = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// How comment steps are shown in the list view.
    /// </summary>
    public CommentsDisplayMode CommentsDisplayMode { get; set; } = CommentsDisplayMode.New;

    /// <summary>
    /// The number of lines a comment may have before it gets a collapse toggle. The name keeps the
    /// spelling its callers use.
    /// </summary>
    public int CommentsHeigth { get; set; } = 3;

    /// <summary>
    /// The default order of the steps of a new XPath.
    /// </summary>
    public DefaultOrderSortXPath DefaultOrderSortXPath { get; set; }

    /// <summary>
    /// How the Studio's window is collapsed while a script runs.
    /// </summary>
    public CollapseMode CollapseMode { get; set; }

    /// <summary>
    /// Whether a debugged script pauses when one of its steps throws.
    /// </summary>
    public PauseOnScriptExceptionMode PauseOnScriptException { get; set; } = PauseOnScriptExceptionMode.ToDoOnException;

    /// <summary>
    /// Whether a debugged script also pauses on errors that the script handles itself.
    /// </summary>
    public PauseOnScriptExceptionHandlingMode PauseOnScriptExceptionHandlingMode { get; set; }

    /// <summary>
    /// The archive format of a project uploaded to the master server.
    /// </summary>
    public UploadMasterFormatArchive UploadMasterFormatArchive { get; set; }

    /// <inheritdoc />
    public bool EnableHighliteOnDebug { get; set; } = true;

    /// <inheritdoc />
    public int HighlitingMilleconds { get; set; } = 1000;

    /// <summary>
    /// The folder a new script is created in by default; the user's documents folder unless set.
    /// </summary>
    public string ScriptDefaultDirectoryPath { get; set; } = GetDocumentsFolder();

    /// <summary>
    /// The folder a new project is created in by default; the user's documents folder unless set.
    /// </summary>
    public string ProjectDefaultDirectoryPath { get; set; } = GetDocumentsFolder();

    /// <inheritdoc />
    public double ScriptDocumentScale { get; set; } = 1.0;

    /// <inheritdoc />
    public FlowchartSettings FlowchartSettings { get; set; } = new();

    #endregion

    #region Public methods

    /// <summary>
    /// Reads the settings file and makes the result <see cref="Default"/>. A value missing from the
    /// file keeps its default, and an undefined language or theme is replaced by the default one.
    /// When the file is missing or can't be read, <paramref name="settings"/> holds the defaults
    /// (which also become <see cref="Default"/>) and the result is false.
    /// </summary>
    public static bool TryLoad(out ApplicationSettings settings)
    {
        var loaded = false;
        settings = new ApplicationSettings();

        try
        {
            var settingsFilePath = GetSettingsFilePath();
            if (File.Exists(settingsFilePath))
            {
                settings = JsonSerializer.Deserialize<ApplicationSettings>(File.ReadAllText(settingsFilePath), JsonOptions)
                           ?? new ApplicationSettings();
                settings.ReplaceInvalidValues();
                loaded = true;
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            // A damaged or unreadable file must not keep the Studio from starting; the next save
            // replaces it.
            settings = new ApplicationSettings();
        }

        _default = settings;
        return loaded;
    }

    /// <summary>
    /// Writes the settings file, creating the data folder when it is missing, and then raises
    /// <see cref="SettingsUpdated"/>. The event is raised even when writing fails, since the values
    /// in memory have changed; the <see cref="IOException"/> or
    /// <see cref="UnauthorizedAccessException"/> then reaches the caller.
    /// </summary>
    public void Save()
    {
        try
        {
            var settingsFilePath = GetSettingsFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFilePath)!);

            // The file is written beside the old one and then moved over it, so that a failed
            // write never leaves a truncated settings file.
            var temporaryFilePath = settingsFilePath + ".tmp";
            File.WriteAllText(temporaryFilePath, JsonSerializer.Serialize(this, JsonOptions));
            File.Move(temporaryFilePath, settingsFilePath, overwrite: true);
        }
        finally
        {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Reports <see cref="StringsDisplayMode"/> as changed even when it was not set, so that the
    /// bindings and the code that read it when it changes read it again.
    /// </summary>
    public void RaiseStringsDisplayModeChanged() => OnPropertyChanged(nameof(StringsDisplayMode));

    #endregion

    #region Private methods

    private static string GetSettingsFilePath()
    {
        var dataDirectory = Environment.GetEnvironmentVariable(DataDirectoryVariable);
        if (string.IsNullOrWhiteSpace(dataDirectory))
        {
            dataDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvvivioRpa", "Studio");
        }

        return Path.Combine(dataDirectory, SettingsFilename);
    }

    /// <summary>
    /// The user's documents folder, else (where the system names none) the home folder.
    /// </summary>
    private static string GetDocumentsFolder()
    {
        var documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return string.IsNullOrEmpty(documentsFolder)
            ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            : documentsFolder;
    }

    /// <summary>
    /// Puts back the defaults where the file held a value the Studio can't use: the start-up
    /// throws on a language or theme that is no member, and a null stands where callers expect an
    /// object.
    /// </summary>
    private void ReplaceInvalidValues()
    {
        if (!Enum.IsDefined(Language))
        {
            Language = DefaultLanguage;
        }

        if (!Enum.IsDefined(AppTheme))
        {
            AppTheme = DefaultAppTheme;
        }

        FlowchartSettings ??= new FlowchartSettings();
        ScriptDefaultDirectoryPath ??= GetDocumentsFolder();
        ProjectDefaultDirectoryPath ??= GetDocumentsFolder();
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion
}
