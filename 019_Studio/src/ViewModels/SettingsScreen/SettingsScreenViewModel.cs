using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using BR.Engine.Enums;
using PluginInstaller.InstallableExtension;
using PluginInstaller.ViewModels;
using ReactiveUI;
using Studio.Interactions;
using Studio.Settings;
using UI.Core;

namespace Studio.ViewModels.SettingsScreen;

/// <summary>
/// The settings screen, a screen of the main window's router. Each setting reads and writes the
/// <see cref="ApplicationSettings"/> given, and a change is saved at once (a failed save is told
/// through <see cref="MessageInteractions.FileSaveError"/>). A change of the language is told to
/// the user through <see cref="NotifyAboutLanguageChanges"/>, since it takes effect at the next
/// start. The screen also shows the browser extensions and the web drivers, each installed from
/// its panel.
/// </summary>
public class SettingsScreenViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly ApplicationSettings _settings;

    public SettingsScreenViewModel(IScreen hostScreen, ApplicationSettings settings)
    {
        HostScreen = hostScreen;
        _settings = settings;

        GoogleChromeExtensionVM = new ExtensionViewModel(ExtensionTypes.Chrome);
        MozillaFirefoxExtensionVM = new ExtensionViewModel(ExtensionTypes.Firefox);
        YandexBrowserExtensionVM = new ExtensionViewModel(ExtensionTypes.Yandex);
        SeleniumExtensionVM = new SeleniumExtensionProviderViewModel();

        ReturnToPreviousScreen = ReactiveCommand.CreateFromObservable(() =>
        {
            var router = HostScreen.Router;
            if (router.NavigationStack.Count > 1)
            {
                return router.NavigateBack.Execute().Select(_ => Unit.Default);
            }

            // The router's back navigation needs a screen under this one; as the first screen,
            // this one is taken off, and the window shows what it showed before it.
            router.NavigationStack.Clear();
            return Observable.Return(Unit.Default);
        });

        SelectScriptDirectoryCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var path = await ShowSelectDirectoryDialogInteraction.Handle(Unit.Default);
            if (path is not null)
            {
                ScriptDefaultDirectoryPath = path;
            }
        });

        SelectProjectDirectoryCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var path = await ShowSelectDirectoryDialogInteraction.Handle(Unit.Default);
            if (path is not null)
            {
                ProjectDefaultDirectoryPath = path;
            }
        });

        // An install that throws, rather than returning a failed result, is shown as an error
        // instead of reaching ReactiveUI's default handler, which would end the Studio.
        foreach (var extension in new[] { GoogleChromeExtensionVM, MozillaFirefoxExtensionVM, YandexBrowserExtensionVM })
        {
            extension.InstallExtensionCommand.ThrownExceptions
                .SelectMany(exception => MessageInteractions.Error.Handle(exception)
                    .Catch<Unit, UnhandledInteractionException<Exception, Unit>>(_ => Observable.Empty<Unit>()))
                .Subscribe();
        }

        // The panels start as not installed and show the state the system reports once it is read.
        _ = Task.WhenAll(
            GoogleChromeExtensionVM.CheckIsExtensionInstalledAsync(),
            MozillaFirefoxExtensionVM.CheckIsExtensionInstalledAsync(),
            YandexBrowserExtensionVM.CheckIsExtensionInstalledAsync());
    }

    #region Routing

    /// <inheritdoc />
    public string? UrlPathSegment => "settings";

    /// <inheritdoc />
    public IScreen HostScreen { get; }

    /// <summary>
    /// Goes back to the screen shown before the settings, or to none when the settings are the
    /// first screen shown.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ReturnToPreviousScreen { get; }

    #endregion

    #region Interactions

    /// <summary>
    /// Tells the user that the language chosen is used after the Studio restarts.
    /// </summary>
    public Interaction<Unit, Unit> NotifyAboutLanguageChanges { get; } = new();

    /// <summary>
    /// Asks the user for a folder; null when none is chosen.
    /// </summary>
    public Interaction<Unit, string?> ShowSelectDirectoryDialogInteraction { get; } = new();

    #endregion

    #region Extensions

    /// <summary>The extension for Chrome (Chromium outside Windows).</summary>
    public ExtensionViewModel GoogleChromeExtensionVM { get; }

    /// <summary>The extension for Firefox.</summary>
    public ExtensionViewModel MozillaFirefoxExtensionVM { get; }

    /// <summary>The extension for Yandex Browser.</summary>
    public ExtensionViewModel YandexBrowserExtensionVM { get; }

    /// <summary>The Selenium web drivers.</summary>
    public SeleniumExtensionProviderViewModel SeleniumExtensionVM { get; }

    #endregion

    #region General

    /// <summary>
    /// The language of the user interface; a change is told through
    /// <see cref="NotifyAboutLanguageChanges"/>.
    /// </summary>
    public Language Language
    {
        get => _settings.Language;
        set
        {
            if (Change(_settings.Language, value, (s, v) => s.Language = v))
            {
                // Without a view to tell it, the change needs no telling.
                NotifyAboutLanguageChanges.Handle(Unit.Default)
                    .Catch<Unit, UnhandledInteractionException<Unit, Unit>>(_ => Observable.Empty<Unit>())
                    .Subscribe();
            }
        }
    }

    /// <summary>
    /// The colour theme; a change is applied to the running Studio at once.
    /// </summary>
    public AppTheme AppTheme
    {
        get => _settings.AppTheme;
        set
        {
            if (Change(_settings.AppTheme, value, (s, v) => s.AppTheme = v))
            {
                App.SetAppTheme(value);
            }
        }
    }

    public bool EnableAutoSave
    {
        get => _settings.EnableAutoSave;
        set => Change(_settings.EnableAutoSave, value, (s, v) => s.EnableAutoSave = v);
    }

    public int AutoSaveIntervalSeconds
    {
        get => _settings.AutoSaveIntervalSeconds;
        set => Change(_settings.AutoSaveIntervalSeconds, value, (s, v) => s.AutoSaveIntervalSeconds = v);
    }

    public bool EnableAutoProjectAnalysis
    {
        get => _settings.EnableAutoProjectAnalysis;
        set => Change(_settings.EnableAutoProjectAnalysis, value, (s, v) => s.EnableAutoProjectAnalysis = v);
    }

    #endregion

    #region Display

    public ScriptViewVariant ScriptViewVariant
    {
        get => _settings.ScriptViewVariant;
        set => Change(_settings.ScriptViewVariant, value, (s, v) => s.ScriptViewVariant = v);
    }

    public CommentsDisplayMode CommentsDisplayMode
    {
        get => _settings.CommentsDisplayMode;
        set => Change(_settings.CommentsDisplayMode, value, (s, v) => s.CommentsDisplayMode = v);
    }

    /// <summary>
    /// The number of lines of a comment (the settings' <see cref="ApplicationSettings.CommentsHeigth"/>).
    /// </summary>
    public int CommentsHeight
    {
        get => _settings.CommentsHeigth;
        set => Change(_settings.CommentsHeigth, value, (s, v) => s.CommentsHeigth = v);
    }

    public StringsDisplayMode StringsDisplayMode
    {
        get => _settings.StringsDisplayMode;
        set => Change(_settings.StringsDisplayMode, value, (s, v) => s.StringsDisplayMode = v);
    }

    /// <summary>
    /// The width of a new flowchart step (the settings' flowchart StepInitialWidth).
    /// </summary>
    public double FlowchartStepInitialWidth
    {
        get => _settings.FlowchartSettings.StepInitialWidth;
        set => Change(_settings.FlowchartSettings.StepInitialWidth, value, (s, v) => s.FlowchartSettings.StepInitialWidth = v);
    }

    public DefaultOrderSortXPath DefaultOrderSortXPath
    {
        get => _settings.DefaultOrderSortXPath;
        set => Change(_settings.DefaultOrderSortXPath, value, (s, v) => s.DefaultOrderSortXPath = v);
    }

    #endregion

    #region Logging and running

    public AddNugetOnActivityUseMode AddNugetOnActivityUseMode
    {
        get => _settings.AddNugetOnActivityUseMode;
        set => Change(_settings.AddNugetOnActivityUseMode, value, (s, v) => s.AddNugetOnActivityUseMode = v);
    }

    public StatusLog StatusLog
    {
        get => _settings.StatusLog;
        set => Change(_settings.StatusLog, value, (s, v) => s.StatusLog = v);
    }

    public LogClearingMode LogClearingMode
    {
        get => _settings.LogClearingMode;
        set => Change(_settings.LogClearingMode, value, (s, v) => s.LogClearingMode = v);
    }

    public CollapseMode CollapseMode
    {
        get => _settings.CollapseMode;
        set => Change(_settings.CollapseMode, value, (s, v) => s.CollapseMode = v);
    }

    public PauseOnScriptExceptionMode PauseOnScriptException
    {
        get => _settings.PauseOnScriptException;
        set => Change(_settings.PauseOnScriptException, value, (s, v) => s.PauseOnScriptException = v);
    }

    public PauseOnScriptExceptionHandlingMode PauseOnScriptExceptionHandlingMode
    {
        get => _settings.PauseOnScriptExceptionHandlingMode;
        set => Change(_settings.PauseOnScriptExceptionHandlingMode, value, (s, v) => s.PauseOnScriptExceptionHandlingMode = v);
    }

    public UploadMasterFormatArchive UploadMasterFormatArchive
    {
        get => _settings.UploadMasterFormatArchive;
        set => Change(_settings.UploadMasterFormatArchive, value, (s, v) => s.UploadMasterFormatArchive = v);
    }

    public bool EnableHighliteOnDebug
    {
        get => _settings.EnableHighliteOnDebug;
        set => Change(_settings.EnableHighliteOnDebug, value, (s, v) => s.EnableHighliteOnDebug = v);
    }

    public int HighlitingMilleconds
    {
        get => _settings.HighlitingMilleconds;
        set => Change(_settings.HighlitingMilleconds, value, (s, v) => s.HighlitingMilleconds = v);
    }

    #endregion

    #region Default directories

    public string ScriptDefaultDirectoryPath
    {
        get => _settings.ScriptDefaultDirectoryPath;
        set => Change(_settings.ScriptDefaultDirectoryPath, value, (s, v) => s.ScriptDefaultDirectoryPath = v);
    }

    public string ProjectDefaultDirectoryPath
    {
        get => _settings.ProjectDefaultDirectoryPath;
        set => Change(_settings.ProjectDefaultDirectoryPath, value, (s, v) => s.ProjectDefaultDirectoryPath = v);
    }

    /// <summary>
    /// Asks for the folder of new scripts (<see cref="ShowSelectDirectoryDialogInteraction"/>).
    /// </summary>
    public ReactiveCommand<Unit, Unit> SelectScriptDirectoryCommand { get; }

    /// <summary>
    /// Asks for the folder of new projects (<see cref="ShowSelectDirectoryDialogInteraction"/>).
    /// </summary>
    public ReactiveCommand<Unit, Unit> SelectProjectDirectoryCommand { get; }

    #endregion

    #region Private methods

    /// <summary>
    /// Writes a new value into the settings, tells the change and saves the settings; a value
    /// equal to the current one changes nothing. True when the value changed.
    /// </summary>
    private bool Change<T>(T current, T value, Action<ApplicationSettings, T> assign, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(current, value))
        {
            return false;
        }

        this.RaisePropertyChanging(propertyName);
        assign(_settings, value);
        this.RaisePropertyChanged(propertyName);
        Save();
        return true;
    }

    private void Save()
    {
        try
        {
            _settings.Save();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The value stays changed for this run; without a handler there is nobody to tell.
            MessageInteractions.FileSaveError.Handle(exception)
                .Catch<Unit, UnhandledInteractionException<Exception, Unit>>(_ => Observable.Empty<Unit>())
                .Subscribe();
        }
    }

    #endregion
}
