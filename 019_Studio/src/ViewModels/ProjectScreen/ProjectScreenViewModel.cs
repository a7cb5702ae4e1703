using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR.Engine.Helper;
using ReactiveUI;
using Studio.Project;
using Studio.Settings;
using Studio.Interactions;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.ViewModels.ProjectScreen.Panels.Notifications;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.ViewModels.ProjectScreen.Tools.AdvancedSearch;
using Studio.ViewModels.ProjectScreen.Tools.CreateUserTemplate;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// The project screen, the main window's first screen: the open script documents, the active one,
/// the dock panels, and the toolbar's commands. Closing a changed document asks whether to save
/// it first.
/// </summary>
public partial class ProjectScreenViewModel : ViewModelBase, IRoutableViewModel, IFileCreationHostInteractible
{
    private ScriptDocumentViewModel? _activeDocument;
    private bool _isLoading;
    private string _loadingMessage = string.Empty;

    public ProjectScreenViewModel(IScreen hostScreen, IScriptTemplateManager scriptTemplates, IProjectTemplateManager projectTemplates,
        ApplicationSettings settings, IActivityLoader activityLoader, MasterServer.UserConnection? master = null)
    {
        HostScreen = hostScreen;
        Master = master ?? new MasterServer.UserConnection();
        _scriptTemplates = scriptTemplates;
        _projectTemplates = projectTemplates;
        _settings = settings;
        ActivityPanelViewModel = new ActivityPanelViewModel(activityLoader);
        ProjectTreePanelViewModel = new ProjectTreePanelViewModel(this);
        InitializeFiles();

        ClosingDocument = ReactiveCommand.CreateFromTask<ScriptDocumentViewModel, bool>(ConfirmClosingAsync);
        CloseDocument = ReactiveCommand.Create<ScriptDocumentViewModel>(document =>
        {
            ScriptDocuments.Remove(document);
            if (ActiveDocument == document)
            {
                ActiveDocument = ScriptDocuments.LastOrDefault();
            }
        });

        InitializeExecution();
        this.WhenAnyValue(x => x.ActiveDocument).Subscribe(document =>
        {
            StepPropertiesPanelViewModel.Document = document;
            ScriptParametersPanelViewModel.Document = document;
            NamespacesPanelViewModel.Document = document;
            VariablesPanelViewModel.Document = document;
        });
        Undo = ReactiveCommand.Create(() => ActiveDocument!.Undo(), DocumentCan(d => d.WhenAnyValue(x => x.CanUndo)));
        Redo = ReactiveCommand.Create(() => ActiveDocument!.Redo(), DocumentCan(d => d.WhenAnyValue(x => x.CanRedo)));
        StartWebRecorder = ReactiveCommand.CreateFromTask(RecordWebAsync, this.WhenAnyValue(x => x.ActiveDocument).Select(d => d is not null));
        StartScreenRecorder = Unavailable();
        RunScrapingDataMaster = Unavailable();
        Search = CreateSearch();
        AnalyzeProject = ReactiveCommand.Create(Analyze);
        OpenCatalog = Unavailable();
        OpenProjectLog = Unavailable();
        SaveAsTemplateCommand = Unavailable();
        OpenGit = Unavailable();
        StartProfiler = Unavailable();
        StopProfiler = Unavailable();
    }

    public string UrlPathSegment => "project";

    public IScreen HostScreen { get; }

    public ObservableCollection<ScriptDocumentViewModel> ScriptDocuments { get; } = new();

    public ScriptDocumentViewModel? ActiveDocument
    {
        get => _activeDocument;
        set => this.RaiseAndSetIfChanged(ref _activeDocument, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }

    public string LoadingMessage
    {
        get => _loadingMessage;
        set => this.RaiseAndSetIfChanged(ref _loadingMessage, value);
    }

    public ExecutionManager ExecutionManager { get; } = new();

    public NotificationPanelViewModel NotificationPanelViewModel { get; } = new();
    public ActivityPanelViewModel ActivityPanelViewModel { get; }
    public ProjectTreePanelViewModel ProjectTreePanelViewModel { get; }

    /// <summary>The Studio's connection to the master, which projects are uploaded to.</summary>
    public MasterServer.UserConnection Master { get; }
    public StepPropertiesPanelViewModel StepPropertiesPanelViewModel { get; } = new();
    public VariablesPanelViewModel VariablesPanelViewModel { get; } = new();
    public NamespacesPanelViewModel NamespacesPanelViewModel { get; } = new();
    public ScriptParametersPanelViewModel ScriptParametersPanelViewModel { get; } = new();
    public UserVariablesViewModel UserVariablesViewModel { get; } = new();
    public ErrorPanelViewModel ErrorPanelViewModel { get; } = new();
    public LogPanelViewModel LogPanelViewModel { get; } = new();
    public BreakpointsPanelViewModel BreakpointsPanelViewModel { get; } = new();
    public ContextVariablesPanelViewModel ContextVariablesPanelViewModel { get; } = new();
    public WatchPanelViewModel WatchPanelViewModel { get; } = new();
    public SearchResultViewModel SearchResultViewModel { get; } = new();

    /// <summary>Answers whether the document may close; a changed one is saved first when the user says so.</summary>
    public ReactiveCommand<ScriptDocumentViewModel, bool> ClosingDocument { get; }

    public ReactiveCommand<ScriptDocumentViewModel, Unit> CloseDocument { get; }

    public ReactiveCommand<Unit, Unit> StartScript { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> StartDebug { get; private set; } = null!;
    public ReactiveCommand<object, Unit> StartByStep { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> PauseExecution { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> StopExecution { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> ContinueExecution { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> NextStep { get; private set; } = null!;
    public ReactiveCommand<Unit, Unit> Undo { get; }
    public ReactiveCommand<Unit, Unit> Redo { get; }
    public ReactiveCommand<Unit, Unit> StartWebRecorder { get; }
    public ReactiveCommand<Unit, Unit> StartScreenRecorder { get; }
    public ReactiveCommand<Unit, Unit> RunScrapingDataMaster { get; }
    public ReactiveCommand<Unit, Unit> Search { get; }
    public ReactiveCommand<Unit, Unit> AnalyzeProject { get; }
    public ReactiveCommand<Unit, Unit> OpenCatalog { get; }
    public ReactiveCommand<Unit, Unit> OpenProjectLog { get; }
    public ReactiveCommand<Unit, Unit> SaveAsTemplateCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenGit { get; }
    public ReactiveCommand<Unit, Unit> StartProfiler { get; }
    public ReactiveCommand<Unit, Unit> StopProfiler { get; }

    public Interaction<Unit, string[]?> ShowMultipleFileSelectionDialog { get; } = new();
    public Interaction<Unit, string?> ShowFileSavingDialog { get; } = new();
    public Interaction<RenameFileViewModel, bool> ShowFileRenameDialog { get; } = new();
    public Interaction<Unit, Unit> CollapseStudio { get; } = new();
    public Interaction<Unit, Unit> RestoreStudio { get; } = new();
    public Interaction<ICreateUserTemplateViewModel, bool> ShowCreateUserTemplateDialog { get; } = new();
    public Interaction<Unit, bool?> SaveChangesInScriptsAndProjectDialog { get; } = new();
    public Interaction<string, bool?> SaveChangesInClosingDocumentDialog { get; } = new();
    public Interaction<AdvancedSearchViewModel, bool> ShowSearchDialog { get; } = new();
    public Interaction<Unit, Unit> SetActivePanelResult { get; } = new();
    public Interaction<FileCreationHostViewModel, bool> ShowFileCreationDialogInteraction { get; } = new();

    private async Task<bool> ConfirmClosingAsync(ScriptDocumentViewModel document)
    {
        if (!document.IsDirty)
        {
            return true;
        }

        switch (await SaveChangesInClosingDocumentDialog.Handle(document.Name))
        {
            case true:
                try
                {
                    document.Save();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    await MessageInteractions.FileSaveError.Handle(e);
                    return false;
                }
                return true;
            case false:
                return true;
            default:
                return false;
        }
    }

    /// <summary>Lists in the errors panel the steps of the open scripts that can't run as they are.</summary>
    private void Analyze()
    {
        ErrorPanelViewModel.Clear();
        foreach (var document in ScriptDocuments)
        {
            foreach (var step in new BR.Logic.Scripting.Base.ScriptWalker(document.Script).AllSteps.Where(s => s.HaveErrors))
            {
                ErrorPanelViewModel.Add(ErrorKind.Error, $"{step.GlobalIndex}. {step.Title}: {step.ErrorString}", document, step, s =>
                {
                    ActiveDocument = document;
                    document.NavigateTo(s);
                });
            }
        }
    }

    /// <summary>Whether the active document, when there is one, can do a thing.</summary>
    private IObservable<bool> DocumentCan(Func<ScriptDocumentViewModel, IObservable<bool>> can)
        => this.WhenAnyValue(x => x.ActiveDocument).Select(d => d is null ? Observable.Return(false) : can(d)).Switch();

    private static ReactiveCommand<Unit, Unit> Unavailable()
        => ReactiveCommand.Create(() => { }, Observable.Return(false));
}
