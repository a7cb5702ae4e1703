using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR.Core.Base;
using BR.Logic;
using BR.Logic.Savers;
using BR.Logic.Scripting.Base;
using System.Reactive.Subjects;
using ReactiveUI;
using Studio.Assistive;
using Studio.DragDrop;
using Studio.Interactions;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen.Tools;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>
/// An open script: its file, its step tree, the steps selected in its view, and the commands on
/// them. Any change of the step tree marks it dirty until it is saved.
/// </summary>
public class ScriptDocumentViewModel : ViewModelBase, IFileCreationHostInteractible
{
    private string _filePath;
    private bool _isDirty;
    private bool _isTrackingHover;
    private readonly Stack<string> _undo = new();
    private readonly Stack<string> _redo = new();
    private string _snapshot;
    private bool _restoring;
    private bool _canUndo;
    private bool _canRedo;

    public ScriptDocumentViewModel(string filePath, Script script)
    {
        _filePath = filePath;
        Script = script;
        ContextManager = new ScriptContextManager(script);
        // Every change of the step tree (deletions are told by the script alone) marks the
        // document changed and is a step of its editing history.
        _snapshot = FileSaver.WriteStepsText(script.Logic.Childs);
        script.OnLogicManipulation += (_, _) =>
        {
            IsDirty = true;
            if (!_restoring)
            {
                Record();
            }
        };
        this.WhenAnyValue(x => x.FilePath).Select(Path.GetFileNameWithoutExtension)
            .ToProperty(this, x => x.Name, out _name);

        var hasSelection = this.WhenAnyValue(x => x.EditableSteps.Count).Select(count => count > 0);
        ToggleStepsEnabled = ReactiveCommand.Create(() => Toggle(s => s.EnableStatus, (s, v) => s.EnableStatus = v), hasSelection);
        ToggleStepsBreakpoints = ReactiveCommand.Create(() => Toggle(s => s.HaveBreakPoint, (s, v) => s.HaveBreakPoint = v), hasSelection);
        Delete = ReactiveCommand.Create(() =>
        {
            Script.DeleteSteps(EditableSteps.ToArray(), true);
            EditableSteps.Clear();
        }, hasSelection);
        CutOrCopy = ReactiveCommand.CreateFromTask<bool>(CutOrCopyAsync, hasSelection);
        PasteSteps = ReactiveCommand.CreateFromTask(PasteStepsAsync);
        GoToStep = ReactiveCommand.CreateFromTask(GoToStepAsync);
        CopyUID = ReactiveCommand.CreateFromObservable<bool, Unit>(
            _ => SystemInteractions.CopyText.Handle(string.Join(Environment.NewLine, EditableSteps.Select(s => s.Id))), hasSelection);
        GoToKnowledgeBase = ReactiveCommand.Create(
            () => KnowledgeBaseManager.OpenActivityPage(((ExecutableStep)EditableSteps[0]).ActivityType),
            this.WhenAnyValue(x => x.EditableSteps.Count).Select(_ => EditableSteps.FirstOrDefault() is ExecutableStep));
        PropagateHoveredStepCommand = ReactiveCommand.Create<ExecutableStep, ExecutableStep>(step =>
        {
            IsTrackingHover = false;
            return step;
        });
        WrapSelectedInContainer = ReactiveCommand.Create(() =>
        {
            var container = new ExecutableStep(typeof(Container));
            Wrap(container, container);
        }, hasSelection);
        WrapSelectedInTryCatch = ReactiveCommand.Create(() =>
        {
            var tryCatch = new ExecutableStep(typeof(TryCatch));
            var tryBranch = new ExecutableStep(typeof(Try));
            tryCatch.Add(tryBranch, false);
            tryCatch.Add(new ExecutableStep(typeof(Catch)), false);
            Wrap(tryCatch, tryBranch);
        }, hasSelection);
        MoveSelectedToNewScript = ReactiveCommand.CreateFromTask(MoveSelectedToNewScriptAsync, hasSelection);
        DropStepData = ReactiveCommand.Create<StepDropData>(HandleDrop);
        DropFileData = ReactiveCommand.CreateFromTask<FileDropData>(HandleDropAsync);
    }

    private readonly ObservableAsPropertyHelper<string?> _name;

    /// <summary>The script's file.</summary>
    public string FilePath
    {
        get => _filePath;
        set => this.RaiseAndSetIfChanged(ref _filePath, value);
    }

    /// <summary>The file's name without its extension.</summary>
    public string Name => _name.Value ?? string.Empty;

    public Script Script { get; }

    public bool IsDirty
    {
        get => _isDirty;
        set => this.RaiseAndSetIfChanged(ref _isDirty, value);
    }

    /// <summary>The steps selected in the document's view.</summary>
    public ObservableCollection<AbstractStep> EditableSteps { get; } = new();

    /// <summary>Switches the selected steps on, or off when all of them are on.</summary>
    public ReactiveCommand<Unit, Unit> ToggleStepsEnabled { get; }

    /// <summary>Sets a breakpoint on the selected steps, or takes it off when all of them have one.</summary>
    public ReactiveCommand<Unit, Unit> ToggleStepsBreakpoints { get; }

    public ReactiveCommand<Unit, Unit> Delete { get; }

    /// <summary>Copies the selected steps to the clipboard; with true, also takes them out.</summary>
    public ReactiveCommand<bool, Unit> CutOrCopy { get; }

    /// <summary>Inserts the steps on the clipboard after the last selected step, or at the end.</summary>
    public ReactiveCommand<Unit, Unit> PasteSteps { get; }

    /// <summary>Asks for a step number and selects that step.</summary>
    public ReactiveCommand<Unit, Unit> GoToStep { get; }

    public Interaction<GoToStepIndexViewModel, bool> ConfirmGoToStep { get; } = new();

    /// <summary>The step that <see cref="GoToStep"/> went to, for the view to bring into sight.</summary>
    public IObservable<AbstractStep> NavigatedStep => _navigatedStep;

    private readonly Subject<AbstractStep> _navigatedStep = new();

    /// <summary>Copies the ids of the selected steps, one a line; the flag is the copy flag of <see cref="CutOrCopy"/>.</summary>
    public ReactiveCommand<bool, Unit> CopyUID { get; }

    /// <summary>Opens the knowledge base's page of the selected step's activity.</summary>
    public ReactiveCommand<Unit, Unit> GoToKnowledgeBase { get; }

    /// <summary>
    /// While true, a click on a step picks it (for a property that names a step, such as a go-to
    /// target) instead of selecting it.
    /// </summary>
    public bool IsTrackingHover
    {
        get => _isTrackingHover;
        set => this.RaiseAndSetIfChanged(ref _isTrackingHover, value);
    }

    /// <summary>Hands on the step picked while <see cref="IsTrackingHover"/>, and ends the picking.</summary>
    public ReactiveCommand<ExecutableStep, ExecutableStep> PropagateHoveredStepCommand { get; }

    /// <summary>Puts the selected steps into a new container, where the first of them stood.</summary>
    public ReactiveCommand<Unit, Unit> WrapSelectedInContainer { get; }

    /// <summary>Puts the selected steps into the try branch of a new try / catch, where the first of them stood.</summary>
    public ReactiveCommand<Unit, Unit> WrapSelectedInTryCatch { get; }

    /// <summary>Moves the selected steps to a new script file, with this script's namespaces and parameters.</summary>
    public ReactiveCommand<Unit, Unit> MoveSelectedToNewScript { get; }

    /// <summary>Asks where the new script of <see cref="MoveSelectedToNewScript"/> goes; null when cancelled.</summary>
    public Interaction<Unit, string?> ShowNewScriptSavingDialog { get; } = new();

    /// <summary>Asks for the new expression of a "set variable" step; null when cancelled.</summary>
    public Interaction<PropertySet, string?> EditPropertySetExpression { get; } = new();

    /// <summary>The variables the steps' expressions can use.</summary>
    public ScriptContextManager ContextManager { get; }

    /// <summary>Edits the expression of a "set variable" step whose text was clicked.</summary>
    public async Task HandleExpressionTextBlockPointerPressedAsync(PropertySet step)
    {
        if (await EditPropertySetExpression.Handle(step) is { } expression)
        {
            step.Expression = expression;
            IsDirty = true;
        }
    }

    public ReactiveCommand<StepDropData, Unit> DropStepData { get; }

    public ReactiveCommand<FileDropData, Unit> DropFileData { get; }

    /// <summary>Adds a step of the dropped activity.</summary>
    public Task AddAsync(ActivityInfoDropData dropData)
    {
        HandleDrop(dropData);
        return Task.CompletedTask;
    }

    /// <summary>Opens the dropped scripts, each in a Studio window of its own.</summary>
    public async Task HandleDropAsync(FileDropData dropData)
    {
        foreach (var path in dropData.Paths.Where(p => p.EndsWith(FileSaver.ScriptExtension, StringComparison.OrdinalIgnoreCase)))
        {
            await SystemInteractions.OpenInNewStudioWindow.Handle(path);
        }
    }

    /// <summary>Tells the view that a dropped file is not a script, to suggest an activity for it.</summary>
    public Interaction<Unit, Unit> SuggestActivity { get; } = new();

    /// <summary>Asks the tree view to refresh its containers after the steps changed.</summary>
    public Interaction<Unit, Unit> RefreshViewContainers { get; } = new();

    /// <summary>Asks the flowchart to refresh the items it shows after the steps changed.</summary>
    public Interaction<Unit, Unit> UpdateFlowchartDisplayedItemsInteraction { get; } = new();

    public Interaction<FileCreationHostViewModel, bool> ShowFileCreationDialogInteraction { get; } = new();

    /// <summary>Toggles the breakpoints of the selected steps (the screen's Ctrl+W).</summary>
    public async Task ToggleFilesBreakpointsAsync() => await ToggleStepsBreakpoints.Execute();

    public bool CanUndo
    {
        get => _canUndo;
        private set => this.RaiseAndSetIfChanged(ref _canUndo, value);
    }

    public bool CanRedo
    {
        get => _canRedo;
        private set => this.RaiseAndSetIfChanged(ref _canRedo, value);
    }

    /// <summary>Puts the steps back as they were before the last change.</summary>
    public void Undo() => Restore(_undo, _redo);

    /// <summary>Makes the last change that was undone again.</summary>
    public void Redo() => Restore(_redo, _undo);

    private void Record()
    {
        _undo.Push(_snapshot);
        _redo.Clear();
        _snapshot = FileSaver.WriteStepsText(Script.Logic.Childs);
        (CanUndo, CanRedo) = (true, false);
    }

    private void Restore(Stack<string> from, Stack<string> to)
    {
        if (from.Count == 0)
        {
            return;
        }

        to.Push(_snapshot);
        _snapshot = from.Pop();
        _restoring = true;
        try
        {
            EditableSteps.Clear();
            Script.DeleteSteps(Script.Logic.Childs.ToArray(), false);
            Script.Logic.Insert(0, FileSaver.ReadStepsText(_snapshot, true), false);
            Script.Renumber();
        }
        finally
        {
            _restoring = false;
        }
        IsDirty = true;
        (CanUndo, CanRedo) = (_undo.Count > 0, _redo.Count > 0);
    }

    /// <summary>Writes the script to its file.</summary>
    public void Save()
    {
        new FileSaver(FilePath).SaveScript(Script, FilePath);
        IsDirty = false;
    }

    /// <summary>
    /// What a drop would do here: steps of this script move, other steps and activities are
    /// copied, and nothing is dropped into one of the dragged steps themselves.
    /// </summary>
    public DropMode CheckDropDataEligibility(DropData dropData) => dropData switch
    {
        StepDropData { Steps.Count: > 0 } steps when steps.Target is { } target && steps.Steps.Any(s => IsSelfOrAncestor(s, target)) => DropMode.None,
        StepDropData { Steps.Count: > 0 } steps => steps.Steps.All(s => RootOf(s) == Script.Logic) ? DropMode.Move : DropMode.Copy,
        ActivityInfoDropData => DropMode.Copy,
        FileDropData files => files.Paths.Any(p => p.EndsWith(FileSaver.ScriptExtension, StringComparison.OrdinalIgnoreCase)) ? DropMode.Copy : DropMode.None,
        _ => DropMode.None,
    };

    /// <summary>Moves or copies the dropped steps to the drop's place.</summary>
    public void HandleDrop(StepDropData dropData)
    {
        var mode = CheckDropDataEligibility(dropData);
        if (mode == DropMode.None)
        {
            return;
        }

        var steps = TopSteps(dropData.Steps);
        if (mode == DropMode.Move)
        {
            Script.DeleteSteps(steps.ToArray(), true);
        }
        else
        {
            steps = FileSaver.ReadStepsText(FileSaver.WriteStepsText(steps));
        }
        Insert(steps, dropData);
    }

    /// <summary>Adds a step of the dropped activity at the drop's place.</summary>
    public void HandleDrop(ActivityInfoDropData dropData) => Insert(new[] { StepFactory.Create(dropData.ActivityInfo) }, dropData);

    private void Insert(IReadOnlyCollection<AbstractStep> steps, DropData dropData)
    {
        var target = dropData.Target;
        var (parent, index) = target switch
        {
            null => (Script.Logic, Script.Logic.Childs.Count),
            _ when dropData.Position.HasFlag(DropPosition.Inside) && target.CanHasChilds => (target, target.Childs.Count),
            _ when dropData.Position.HasFlag(DropPosition.Up) => (target.Parent!, target.Index),
            _ => (target.Parent!, target.Index + 1),
        };
        parent.Insert(index, steps, true);
        Script.Renumber();
        EditableSteps.Clear();
        foreach (var step in steps)
        {
            EditableSteps.Add(step);
        }
    }

    private static bool IsSelfOrAncestor(AbstractStep step, AbstractStep? of) => of is not null && (of == step || IsSelfOrAncestor(step, of.Parent));

    private static AbstractStep RootOf(AbstractStep step) => step.Parent is null ? step : RootOf(step.Parent);

    private List<AbstractStep> TopSelectedSteps() => TopSteps(EditableSteps);

    /// <summary>The steps that are not inside another of them, in script order.</summary>
    private static List<AbstractStep> TopSteps(IReadOnlyCollection<AbstractStep> steps)
        => steps.Where(s => !steps.Contains(s.Parent!)).OrderBy(s => s.GlobalIndex).ToList();

    /// <summary>Puts the selected steps into <paramref name="holder"/>, and the wrapper where the first of them stood.</summary>
    private void Wrap(AbstractStep wrapper, AbstractStep holder)
    {
        var steps = TopSelectedSteps();
        var (parent, index) = (steps[0].Parent!, steps[0].Index);
        Script.DeleteSteps(steps.ToArray(), true);
        holder.Insert(0, steps, false);
        parent.Insert(Math.Min(index, parent.Childs.Count), new[] { wrapper }, true);
        Script.Renumber();
        EditableSteps.Clear();
        EditableSteps.Add(wrapper);
    }

    private async Task MoveSelectedToNewScriptAsync()
    {
        if (await ShowNewScriptSavingDialog.Handle(Unit.Default) is not { } path)
        {
            return;
        }

        var steps = TopSelectedSteps();
        var script = new Script();
        script.Namespaces.AddRange(Script.Namespaces);
        script.Parameters.AddRange(Script.Parameters);
        Script.DeleteSteps(steps.ToArray(), true);
        script.Logic.Insert(0, steps, false);
        new FileSaver(path).SaveScript(script, path);
        EditableSteps.Clear();
    }

    private async Task CutOrCopyAsync(bool cut)
    {
        var steps = TopSelectedSteps().ToArray();
        await SystemInteractions.CopyText.Handle(FileSaver.WriteStepsText(steps));
        if (cut)
        {
            Script.DeleteSteps(steps, true);
            EditableSteps.Clear();
        }
    }

    private async Task PasteStepsAsync()
    {
        var text = await SystemInteractions.GetClipboardText.Handle(Unit.Default);
        List<AbstractStep> steps;
        try
        {
            steps = FileSaver.ReadStepsText(text ?? string.Empty);
        }
        catch (Exception e) when (e is Newtonsoft.Json.JsonException or InvalidDataException)
        {
            return; // the clipboard holds no steps
        }

        var after = EditableSteps.OrderBy(s => s.GlobalIndex).LastOrDefault();
        var parent = after?.Parent ?? Script.Logic;
        parent.Insert(after is null ? parent.Childs.Count : after.Index + 1, steps, true);
        Script.Renumber();
        EditableSteps.Clear();
        steps.ForEach(EditableSteps.Add);
    }

    private async Task GoToStepAsync()
    {
        var steps = new ScriptWalker(Script).AllSteps;
        if (steps.Count == 0)
        {
            return;
        }

        var dialog = new GoToStepIndexViewModel(1, steps.Count);
        if (await ConfirmGoToStep.Handle(dialog) && dialog.Index is { } index)
        {
            NavigateTo(steps[index - 1]);
        }
    }

    /// <summary>Selects the step and brings it into view.</summary>
    public void NavigateTo(AbstractStep step)
    {
        EditableSteps.Clear();
        EditableSteps.Add(step);
        _navigatedStep.OnNext(step);
    }

    private void Toggle(Func<AbstractStep, bool> get, Action<AbstractStep, bool> set)
    {
        var value = !EditableSteps.All(get);
        foreach (var step in EditableSteps)
        {
            set(step, value);
        }
        IsDirty = true;
    }
}
