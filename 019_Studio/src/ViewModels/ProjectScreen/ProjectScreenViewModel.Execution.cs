using System.Reactive;
using System.Reactive.Linq;
using BR.Logic;
using BR.Logic.Processor;
using ReactiveUI;
using Studio.Settings;

namespace Studio.ViewModels.ProjectScreen;

// The run of the active script through the engine, and the panels that show it.
public partial class ProjectScreenViewModel
{
    private ScriptDocumentViewModel? _runDocument;
    private bool _runIsDebug;
    private bool _collapsed;

    private void InitializeExecution()
    {
        var state = this.WhenAnyValue(x => x.ExecutionManager.State);
        var canStart = this.WhenAnyValue(x => x.ActiveDocument, x => x.ExecutionManager.State,
            (document, s) => document is not null && s == ExecutionState.Stopped);
        StartScript = ReactiveCommand.Create(() => Start(false, null), canStart);
        StartDebug = ReactiveCommand.Create(() => Start(true, null), canStart);
        // A run from a step is a debug run, so that the breakpoints after the step stop it.
        StartByStep = ReactiveCommand.Create<object>(step => Start(true, (AbstractStep)step), canStart);
        PauseExecution = ReactiveCommand.Create(ExecutionManager.Pause, state.Select(s => s == ExecutionState.Running));
        StopExecution = ReactiveCommand.Create(ExecutionManager.Stop, state.Select(s => s != ExecutionState.Stopped));
        ContinueExecution = ReactiveCommand.Create(ExecutionManager.Continue, state.Select(s => s == ExecutionState.Paused));
        NextStep = ReactiveCommand.Create(ExecutionManager.NextStep, state.Select(s => s == ExecutionState.Paused));

        ExecutionManager.Log.Subscribe(e => LogPanelViewModel.Add(e.Step, e.Message));
        ExecutionManager.Failed.Subscribe(e =>
        {
            var step = (e as StepExecutionException)?.Step;
            LogPanelViewModel.Add(step, e.Message);
            if (_runDocument is { } document)
            {
                ErrorPanelViewModel.Add(Panels.ErrorKind.Error, e.Message, document, step, GoToStep);
            }
        });
        LogPanelViewModel.NavigateToStep = ReactiveCommand.Create<AbstractStep>(GoToStep);
        BreakpointsPanelViewModel.NavigateToStep = LogPanelViewModel.NavigateToStep;

        // The Studio is collapsed while a script runs, as the settings say, and restored after.
        state.Select(s => s != ExecutionState.Stopped).DistinctUntilChanged().Skip(1).SelectMany(running =>
            running && _settings.CollapseMode is CollapseMode.OnRunAndDebug || running && _settings.CollapseMode == CollapseMode.OnRun && !_runIsDebug
                ? CollapseStudio.Handle(Unit.Default).Do(_ => _collapsed = true)
                : !running && _collapsed
                    ? RestoreStudio.Handle(Unit.Default).Do(_ => _collapsed = false)
                    : Observable.Return(Unit.Default)).Subscribe();

        // The variables and the watched expressions are shown only while the run is paused.
        state.Subscribe(s =>
        {
            if (s == ExecutionState.Paused && ExecutionManager.Processor is { } processor)
            {
                ContextVariablesPanelViewModel.Show(processor.Context, ExecutionManager.Script?.AllNamespaces);
                WatchPanelViewModel.Show(processor.Context, ExecutionManager.Script?.AllNamespaces);
            }
            else
            {
                ContextVariablesPanelViewModel.Clear();
                WatchPanelViewModel.Clear();
            }
        });

        // The breakpoints panel lists those of the open documents, again after each change of them.
        BreakpointsPanelViewModel.Documents = ScriptDocuments;
        ScriptDocuments.CollectionChanged += (_, e) =>
        {
            foreach (var document in e.NewItems?.OfType<ScriptDocumentViewModel>() ?? Enumerable.Empty<ScriptDocumentViewModel>())
            {
                document.ToggleStepsBreakpoints.Subscribe(_ => BreakpointsPanelViewModel.Refresh());
                document.Script.Logic.StepManipulated += (_, _) => BreakpointsPanelViewModel.Refresh();
            }

            BreakpointsPanelViewModel.Refresh();
        };
    }

    /// <summary>Shows the step in the open document that holds it.</summary>
    private void GoToStep(AbstractStep step)
    {
        var document = ScriptDocuments.FirstOrDefault(d => new BR.Logic.Scripting.Base.ScriptWalker(d.Script).AllSteps.Contains(step));
        if (document is not null)
        {
            ActiveDocument = document;
            document.NavigateTo(step);
        }
    }

    /// <summary>Runs the active document's script, from <paramref name="startStep"/> when one is given.</summary>
    private void Start(bool isDebug, AbstractStep? startStep)
    {
        (_runDocument, _runIsDebug) = (ActiveDocument, isDebug);
        if (_settings.LogClearingMode == LogClearingMode.TurnOn)
        {
            LogPanelViewModel.Items.Clear();
        }
        BreakpointsPanelViewModel.Refresh();
        ExecutionManager.Start(ActiveDocument!.Script, isDebug, startStep);
    }
}
