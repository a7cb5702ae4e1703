using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BR.Core.Attributes;
using BR.Engine.Helper;
using BR.Logic;
using BR.Logic.Scripting.Base;
using BR.Logic.Steps.Events;
using BR;
using ReactiveUI;
using Studio.Text;
using Studio.ViewModels.ProjectScreen.Panels.Activities;
using Studio.ViewModels.ProjectScreen.Tools;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

// The project screen's dock panels, each shown through the view registered for it. The screen
// reads the counts below for the panels' titles.

/// <summary>
/// The steps of the step libraries, to drag into a script: the activities the loader finds,
/// grouped by the first part of their path ("Group > Name"), and filtered by <see cref="SearchText"/>.
/// </summary>
public class ActivityPanelViewModel : ViewModelBase
{
    private readonly IActivityLoader _loader;
    private string _searchText = string.Empty;
    private IReadOnlyList<ActivityTreeItemViewModel>? _all;

    public ActivityPanelViewModel(IActivityLoader loader)
    {
        _loader = loader;
        loader.ActivitiesChanged += (_, _) => RxApp.MainThreadScheduler.Schedule(() =>
        {
            _all = null;
            Refresh();
        });
        this.WhenAnyValue(x => x.SearchText).Subscribe(_ => Refresh());
    }

    public ObservableCollection<ActivityGroupViewModel> Groups { get; } = new();

    public string SearchText { get => _searchText; set => this.RaiseAndSetIfChanged(ref _searchText, value); }

    private void Refresh()
    {
        _all ??= _loader.GetActivityTypes().Select(t => new ActivityTreeItemViewModel(t)).ToList();
        Groups.Clear();
        var found = _all.Where(a => a.Name.Contains(SearchText.Trim(), StringComparison.CurrentCultureIgnoreCase));
        foreach (var group in found.GroupBy(a => a.Group).OrderBy(g => g.Key, StringComparer.CurrentCulture))
        {
            Groups.Add(new ActivityGroupViewModel(group.Key, group.OrderBy(a => a.Name, StringComparer.CurrentCulture).ToList()));
        }
    }
}

/// <summary>A group of the activities panel.</summary>
public class ActivityGroupViewModel : ViewModelBase
{
    public ActivityGroupViewModel(string name, IReadOnlyList<ActivityTreeItemViewModel> activities)
    {
        Name = name;
        Activities = activities;
    }

    public string Name { get; }

    public IReadOnlyList<ActivityTreeItemViewModel> Activities { get; }
}

/// <summary>
/// The files of the open project, each opened by a double click or renamed from its menu; with
/// no project open, it offers to create one (<see cref="EmptyContent"/>).
/// </summary>
public class ProjectTreePanelViewModel : ViewModelBase
{
    private readonly ProjectScreenViewModel _screen;
    private string? _projectFilePath;
    private string? _projectName;

    public ProjectTreePanelViewModel(ProjectScreenViewModel screen)
    {
        _screen = screen;
        EmptyContent = new ProjectTreeEmptyContentViewModel(screen);
        OpenItem = ReactiveCommand.CreateFromTask<ProjectFileItemViewModel>(item => screen.OpenFileAsync(item.FullPath));
        RenameItem = ReactiveCommand.CreateFromTask<ProjectFileItemViewModel>(RenameAsync);
        SetAsMain = ReactiveCommand.Create<ProjectFileItemViewModel>(item =>
        {
            UpdateProject(project =>
            {
                foreach (var file in project.Files)
                {
                    file.IsMain = Full(file.Path) == item.FullPath;
                }
            });
        });
        UploadToMaster = ReactiveCommand.CreateFromTask(UploadToMasterAsync, this.WhenAnyValue(x => x.ProjectFilePath).Select(p => p is not null));

        // The tool windows of the panel's buttons: the project's dependencies, and the NuGet sources.
        OpenDependencyManager = ReactiveCommand.CreateFromObservable(
            () => ShowDependencyManagerInteraction.Handle(new Tools.DependencyManager.DependencyManagerViewModel(Path.GetDirectoryName(ProjectFilePath)!)),
            this.WhenAnyValue(x => x.ProjectFilePath).Select(path => path is not null));
        OpenNugetSourceManager = ReactiveCommand.CreateFromObservable(() => ShowNugetSourceManagerInteraction.Handle(new Tools.DependencyManager.NugetSourceManagerViewModel()));
        OpenDependencyManager.ThrownExceptions.Merge(OpenNugetSourceManager.ThrownExceptions)
            .SelectMany(e => Interactions.MessageInteractions.Error.Handle(e)).Subscribe();
    }

    public ReactiveCommand<Unit, Unit> OpenDependencyManager { get; }

    public ReactiveCommand<Unit, Unit> OpenNugetSourceManager { get; }

    public Interaction<Tools.DependencyManager.DependencyManagerViewModel, Unit> ShowDependencyManagerInteraction { get; } = new();

    public Interaction<Tools.DependencyManager.NugetSourceManagerViewModel, Unit> ShowNugetSourceManagerInteraction { get; } = new();

    /// <summary>The project file, when a project is open.</summary>
    public string? ProjectFilePath { get => _projectFilePath; private set => this.RaiseAndSetIfChanged(ref _projectFilePath, value); }

    public string? ProjectName { get => _projectName; private set => this.RaiseAndSetIfChanged(ref _projectName, value); }

    public ObservableCollection<ProjectFileItemViewModel> Files { get; } = new();

    public ProjectTreeEmptyContentViewModel EmptyContent { get; }

    public ReactiveCommand<ProjectFileItemViewModel, Unit> OpenItem { get; }

    public ReactiveCommand<ProjectFileItemViewModel, Unit> RenameItem { get; }

    public ReactiveCommand<ProjectFileItemViewModel, Unit> SetAsMain { get; }

    /// <summary>Opens the upload of the project to the master, once signed in there and the project's link is read.</summary>
    public ReactiveCommand<Unit, Unit> UploadToMaster { get; }

    /// <summary>Shows the window of the upload to the master.</summary>
    public Interaction<Master.MasterProjectSetupViewModel, bool> ShowMasterProjectSetupInteraction { get; } = new();

    /// <summary>Shows the project's files.</summary>
    public void Open(string projectFilePath, BR.Logic.Project project)
    {
        ProjectFilePath = projectFilePath;
        ProjectName = project.Name;
        Files.Clear();
        foreach (var file in project.Files)
        {
            Files.Add(new ProjectFileItemViewModel(Full(file.Path), file.IsMain));
        }
    }

    /// <summary>Follows a file of the project to its new name, in the project file too.</summary>
    public void RenameFile(string oldPath, string newPath)
    {
        if (Files.All(f => f.FullPath != oldPath))
        {
            return;
        }

        var relative = Path.GetRelativePath(Path.GetDirectoryName(ProjectFilePath)!, newPath).Replace('\\', '/');
        UpdateProject(project =>
        {
            foreach (var file in project.Files.Where(f => Full(f.Path) == oldPath))
            {
                file.Path = relative;
            }
        });
    }

    private async Task RenameAsync(ProjectFileItemViewModel item)
    {
        var document = _screen.ScriptDocuments.FirstOrDefault(d => d.FilePath == item.FullPath);
        if (document is null)
        {
            await _screen.OpenFileAsync(item.FullPath);
            document = _screen.ScriptDocuments.FirstOrDefault(d => d.FilePath == item.FullPath);
        }

        if (document is not null)
        {
            await _screen.RenameDocument.Execute(document);
        }
    }

    private async Task UploadToMasterAsync()
    {
        var setup = new Master.MasterProjectSetupViewModel(_screen.Master, ProjectFilePath!, Settings.ApplicationSettings.Default.UploadMasterFormatArchive);
        // A failed sign-in or read is told by the setup's own message, and the window stays shut.
        if (await setup.Load.Execute().Select(_ => true).Catch(Observable.Return(false)))
        {
            await ShowMasterProjectSetupInteraction.Handle(setup);
        }
    }

    private void UpdateProject(Action<BR.Logic.Project> change)
    {
        var saver = new BR.Logic.Savers.FileSaver(ProjectFilePath!);
        Exception? error = null;
        var project = saver.ReadProject(ref error) ?? throw error!;
        change(project);
        saver.SaveProject(project);
        Open(ProjectFilePath!, project);
    }

    private string Full(string relative) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ProjectFilePath)!, relative));
}

/// <summary>A file of the project panel.</summary>
public class ProjectFileItemViewModel : ViewModelBase
{
    public ProjectFileItemViewModel(string fullPath, bool isMain)
    {
        FullPath = fullPath;
        IsMain = isMain;
    }

    public string FullPath { get; }

    public string Name => Path.GetFileName(FullPath);

    public bool IsMain { get; }
}

/// <summary>The project panel with no project open: a button that creates one through the wizard.</summary>
public class ProjectTreeEmptyContentViewModel : ViewModelBase, Creation.IFileCreationHostInteractible
{
    public ProjectTreeEmptyContentViewModel(ProjectScreenViewModel screen)
    {
        CreateProject = ReactiveCommand.CreateFromObservable(() => screen.CreateFile.Execute());
    }

    public ReactiveCommand<Unit, Unit> CreateProject { get; }

    // The screen's own wizard interaction shows the window; this panel hands its command on to it.
    public Interaction<Creation.FileCreationHostViewModel, bool> ShowFileCreationDialogInteraction { get; } = new();
}

/// <summary>
/// The variables the active script's steps can use: its parameters, and the variables its steps
/// set (a "set variable" step, or an output property given a variable's name), each once, with
/// the step around it as its scope. A variable renamed here is renamed wherever the script names it.
/// </summary>
public class VariablesPanelViewModel : ViewModelBase
{
    private readonly VariableSearchService _search = new();
    private ScriptDocumentViewModel? _document;
    private VariableItemViewModel? _selectedArgument;
    private IDisposable? _documentChanges;

    public VariablesPanelViewModel()
    {
        this.WhenAnyValue(x => x.Document).Subscribe(document =>
        {
            _documentChanges?.Dispose();
            _documentChanges = document is null
                ? null
                : Observable.FromEventPattern<StepManipulationEventArgs>(h => document.Script.OnLogicManipulation += h, h => document.Script.OnLogicManipulation -= h)
                    .Subscribe(_ => Refresh());
            Refresh();
        });
        this.WhenAnyValue(x => x.Document).Select(d => d is null).ToProperty(this, x => x.IsContextDisabled, out _isContextDisabled);
        RenameVariableCommand = ReactiveCommand.CreateFromTask(RenameAsync, this.WhenAnyValue(x => x.SelectedArgument).Select(v => v is not null));
    }

    private readonly ObservableAsPropertyHelper<bool> _isContextDisabled;

    public ScriptDocumentViewModel? Document { get => _document; set => this.RaiseAndSetIfChanged(ref _document, value); }

    public ObservableCollection<VariableItemViewModel> Variables { get; } = new();

    /// <summary>With no script open there are no variables to show.</summary>
    public bool IsContextDisabled => _isContextDisabled.Value;

    public VariableItemViewModel? SelectedArgument { get => _selectedArgument; set => this.RaiseAndSetIfChanged(ref _selectedArgument, value); }

    public ReactiveCommand<Unit, Unit> RenameVariableCommand { get; }

    public Interaction<RenameVariableViewModel, bool> ShowVariableRenameDialog { get; } = new();

    private void Refresh()
    {
        Variables.Clear();
        if (Document?.Script is not { } script)
        {
            return;
        }

        foreach (var parameter in script.Parameters)
        {
            Variables.Add(new VariableItemViewModel(parameter.Name, parameter.Type.Representation(), script.Logic.Representation));
        }
        foreach (var step in new ScriptWalker(script).AllSteps)
        {
            var set = step is PropertySet { VariableName: { Length: > 0 } variable }
                ? new[] { (variable, "var") }
                : step.PropertyValues.Where(v => v.Property.IsOut && v.OutVariableName is not null)
                    .Select(v => (v.OutVariableName!, v.Property.Type.Representation()));
            foreach (var (name, type) in set.Where(v => Variables.All(known => known.Name != v.Item1)))
            {
                Variables.Add(new VariableItemViewModel(name, type, step.Parent?.Representation ?? script.Logic.Representation));
            }
        }
    }

    private async Task RenameAsync()
    {
        var document = Document!;
        var oldName = SelectedArgument!.Name;
        var context = await document.ContextManager.GetStepContextAsync(document.Script.Logic, false);
        context.Set(oldName, typeof(object), null);
        foreach (var variable in Variables.Where(v => v.Name != oldName))
        {
            context.Set(variable.Name, typeof(object), null);
        }

        var rename = new RenameVariableViewModel(_search, document, context, null, oldName);
        if (!await ShowVariableRenameDialog.Handle(rename) || rename.NewEntityName is not { } newName || newName == oldName)
        {
            return;
        }

        foreach (var parameter in document.Script.Parameters.Where(p => p.Name == oldName))
        {
            parameter.Name = newName;
        }
        foreach (var step in new ScriptWalker(document.Script).AllSteps)
        {
            if (step is PropertySet set)
            {
                set.VariableName = set.VariableName == oldName ? newName : set.VariableName;
                set.Expression = set.Expression is null ? null : _search.ReplaceInText(set.Expression, oldName, newName);
                continue;
            }

            foreach (var value in step.PropertyValues)
            {
                if (value.Property.IsOut && string.IsNullOrWhiteSpace(value.Expression) && value.Value as string == oldName)
                {
                    value.Value = newName;
                }
                else if (value.Expression is { } expression && _search.CountInText(expression, oldName) > 0)
                {
                    step.SetPropertyExpression(value.PropertyName, _search.ReplaceInText(expression, oldName, newName));
                }
            }
        }

        document.IsDirty = true;
        Refresh();
    }
}

/// <summary>A row of the variables panel.</summary>
public class VariableItemViewModel : ViewModelBase
{
    public VariableItemViewModel(string name, string typeRepresentation, string scopeName)
    {
        Name = name;
        TypeRepresentation = typeRepresentation;
        ScopeName = scopeName;
    }

    public string Name { get; }

    public string TypeRepresentation { get; }

    public string ScopeName { get; }
}

/// <summary>The namespaces of the active script's expressions: added and deleted here.</summary>
public class NamespacesPanelViewModel : ViewModelBase
{
    private ScriptDocumentViewModel? _document;
    private string _newNamespace = string.Empty;
    private string? _selectedNamespace;

    public NamespacesPanelViewModel()
    {
        var hasDocument = this.WhenAnyValue(x => x.Document).Select(d => d is not null);
        AddNamespace = ReactiveCommand.Create(() =>
        {
            var name = NewNamespace.Trim();
            if (!Document!.Script.Namespaces.Contains(name))
            {
                Document.Script.Namespaces.Add(name);
                Namespaces.Add(name);
                Document.IsDirty = true;
            }
            NewNamespace = string.Empty;
        }, this.WhenAnyValue(x => x.Document, x => x.NewNamespace, (d, n) => d is not null && IsNamespaceName(n)));
        DeleteNamespace = ReactiveCommand.Create(() =>
        {
            Document!.Script.Namespaces.Remove(SelectedNamespace!);
            Namespaces.Remove(SelectedNamespace!);
            Document.IsDirty = true;
        }, this.WhenAnyValue(x => x.Document, x => x.SelectedNamespace, (d, n) => d is not null && n is not null));
        this.WhenAnyValue(x => x.Document).Subscribe(document =>
        {
            Namespaces.Clear();
            foreach (var name in document?.Script.Namespaces ?? Enumerable.Empty<string>())
            {
                Namespaces.Add(name);
            }
        });
    }

    public ScriptDocumentViewModel? Document { get => _document; set => this.RaiseAndSetIfChanged(ref _document, value); }

    public ObservableCollection<string> Namespaces { get; } = new();

    public string NewNamespace { get => _newNamespace; set => this.RaiseAndSetIfChanged(ref _newNamespace, value); }

    public string? SelectedNamespace { get => _selectedNamespace; set => this.RaiseAndSetIfChanged(ref _selectedNamespace, value); }

    public ReactiveCommand<Unit, Unit> AddNamespace { get; }

    public ReactiveCommand<Unit, Unit> DeleteNamespace { get; }

    private static bool IsNamespaceName(string text)
        => text.Trim() is { Length: > 0 } name && name.Split('.').All(part => part.Length > 0
            && (char.IsLetter(part[0]) || part[0] == '_') && part.All(c => char.IsLetterOrDigit(c) || c == '_'));
}

/// <summary>The user's own variables.</summary>
public class UserVariablesViewModel : ViewModelBase
{
    public ObservableCollection<object> UserVariables { get; } = new();
}

/// <summary>
/// The errors and warnings of the runs: each with its script and step, shown when its kind is
/// checked; a double click goes to the step.
/// </summary>
public class ErrorPanelViewModel : ViewModelBase
{
    private readonly List<ErrorItemViewModel> _all = new();
    private ErrorItemViewModel? _selectedItem;
    private bool? _showErrors = true;
    private bool? _showWarnings = true;

    public ErrorPanelViewModel()
    {
        this.WhenAnyValue(x => x.ShowErrors, x => x.ShowWarnings).Subscribe(_ => Filter());
    }

    public ObservableCollection<ErrorItemViewModel> Exceptions { get; } = new();

    public ErrorItemViewModel? SelectedItem { get => _selectedItem; set => this.RaiseAndSetIfChanged(ref _selectedItem, value); }

    public bool? ShowErrors { get => _showErrors; set => this.RaiseAndSetIfChanged(ref _showErrors, value); }

    public bool? ShowWarnings { get => _showWarnings; set => this.RaiseAndSetIfChanged(ref _showWarnings, value); }

    /// <summary>Adds an error of a script's step; a go-to of the step selects it in its document.</summary>
    public void Add(ErrorKind kind, string text, ScriptDocumentViewModel script, AbstractStep? step, Action<AbstractStep>? goToStep)
    {
        _all.Add(new ErrorItemViewModel(new ErrorInfo(kind, script, text), step, goToStep));
        Filter();
    }

    public void Clear()
    {
        _all.Clear();
        Filter();
    }

    private void Filter()
    {
        Exceptions.Clear();
        foreach (var item in _all.Where(i => i.Error.ExceptionType == ErrorKind.Error ? ShowErrors == true : ShowWarnings == true))
        {
            Exceptions.Add(item);
        }
    }
}

public enum ErrorKind
{
    Error,
    Warning
}

/// <summary>An error: its kind, the script it is in and its text.</summary>
public record ErrorInfo(ErrorKind ExceptionType, ScriptDocumentViewModel Script, string Text);

/// <summary>A row of the errors panel.</summary>
public class ErrorItemViewModel : ViewModelBase
{
    public ErrorItemViewModel(ErrorInfo error, AbstractStep? step, Action<AbstractStep>? goToStep)
    {
        Error = error;
        NavigateToStep = ReactiveCommand.Create(() => goToStep!(step!), Observable.Return(step is not null && goToStep is not null));
    }

    public ErrorInfo Error { get; }

    public ReactiveCommand<Unit, Unit> NavigateToStep { get; }
}

/// <summary>
/// What the last search found: the steps and the parameters whose text matched, each with its
/// script; a double click or "Go to" shows the step (or the parameter's script), and Update runs
/// the search again.
/// </summary>
public class SearchResultViewModel : ViewModelBase
{
    private string _searchText = string.Empty;
    private int _resultsFound;
    private StepSearchResultViewModel? _selectedStep;
    private ParameterSearchResultViewModel? _selectedParameter;

    public ObservableCollection<StepSearchResultViewModel> Steps { get; } = new();

    public ObservableCollection<ParameterSearchResultViewModel> Parameters { get; } = new();

    public int ResultsFound { get => _resultsFound; private set => this.RaiseAndSetIfChanged(ref _resultsFound, value); }

    /// <summary>The text that was looked for.</summary>
    public string SearchText { get => _searchText; private set => this.RaiseAndSetIfChanged(ref _searchText, value); }

    public StepSearchResultViewModel? SelectedStep { get => _selectedStep; set => this.RaiseAndSetIfChanged(ref _selectedStep, value); }

    public ParameterSearchResultViewModel? SelectedParameter { get => _selectedParameter; set => this.RaiseAndSetIfChanged(ref _selectedParameter, value); }

    /// <summary>Runs the last search again; set by the screen.</summary>
    public ReactiveCommand<Unit, Unit>? Update { get; set; }

    /// <summary>Replaces the results with those of a search for <paramref name="searchText"/>.</summary>
    public void Show(string searchText, IEnumerable<StepSearchResultViewModel> steps, IEnumerable<ParameterSearchResultViewModel> parameters)
    {
        SearchText = searchText;
        Steps.Clear();
        Parameters.Clear();
        foreach (var step in steps)
        {
            Steps.Add(step);
        }

        foreach (var parameter in parameters)
        {
            Parameters.Add(parameter);
        }

        ResultsFound = Steps.Count + Parameters.Count;
    }
}

/// <summary>A step that a search found.</summary>
public class StepSearchResultViewModel : ViewModelBase
{
    public StepSearchResultViewModel(ScriptDocumentViewModel script, AbstractStep step, Action<AbstractStep> goToStep)
    {
        Script = script;
        Step = step;
        NavigateToStep = ReactiveCommand.Create(() => goToStep(step));
    }

    public ScriptDocumentViewModel Script { get; }

    public AbstractStep Step { get; }

    /// <summary>The step's title and text, with each "[Property]" of the text replaced by the property's value.</summary>
    public string StepName
    {
        get
        {
            var text = System.Text.RegularExpressions.Regex.Replace(Step.Representation, @"\[(\w+)\]", match =>
                Step.PropertyValues.FirstOrDefault(v => v.PropertyName == match.Groups[1].Value)?.ValueRepresentation ?? match.Value);
            return string.IsNullOrEmpty(Step.Title) ? text : $"{Step.Title}: {text}";
        }
    }

    public ReactiveCommand<Unit, Unit> NavigateToStep { get; }
}

/// <summary>A parameter that a search found; going to it makes its script the active one.</summary>
public class ParameterSearchResultViewModel : ViewModelBase
{
    public ParameterSearchResultViewModel(ScriptDocumentViewModel script, Parameter parameter, Action<ScriptDocumentViewModel> goToScript)
    {
        Script = script;
        Parameter = parameter;
        NavigateToParameter = ReactiveCommand.Create(() => goToScript(script));
    }

    public ScriptDocumentViewModel Script { get; }

    public Parameter Parameter { get; }

    public string TypeName => Parameter.Type.Representation();

    public ReactiveCommand<Unit, Unit> NavigateToParameter { get; }
}
