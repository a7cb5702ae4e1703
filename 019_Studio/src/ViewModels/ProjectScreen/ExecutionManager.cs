using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using BR.Logic;
using BR.Logic.Processor;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>Where the run of the project screen is.</summary>
public enum ExecutionState
{
    Stopped,
    Running,
    Paused
}

/// <summary>
/// The run of the project screen: one script at a time through the engine on a background task,
/// its state, and the id of the step it is at, for the views to highlight. What the run reports
/// reaches its members and observers on the main thread.
/// </summary>
public class ExecutionManager : ViewModelBase
{
    private readonly Subject<LogEventArgs> _log = new();
    private readonly Subject<Exception> _failed = new();
    private string? _currentStepId;
    private ExecutionState _state;
    private ScriptProcessor? _processor;
    private CancellationTokenSource? _cancellation;

    public string? CurrentStepId
    {
        get => _currentStepId;
        set => this.RaiseAndSetIfChanged(ref _currentStepId, value);
    }

    public ExecutionState State
    {
        get => _state;
        private set => this.RaiseAndSetIfChanged(ref _state, value);
    }

    /// <summary>The engine of the run; null while none runs.</summary>
    public ScriptProcessor? Processor
    {
        get => _processor;
        private set => this.RaiseAndSetIfChanged(ref _processor, value);
    }

    /// <summary>The script of the run; null while none runs.</summary>
    public Script? Script { get; private set; }

    /// <summary>The task of the run; completed while none runs.</summary>
    public Task Completion { get; private set; } = Task.CompletedTask;

    /// <summary>The lines the run's steps log.</summary>
    public IObservable<LogEventArgs> Log => _log;

    /// <summary>The error that ended a run; a stopped run ends without one.</summary>
    public IObservable<Exception> Failed => _failed;

    /// <summary>
    /// Starts a run of <paramref name="script"/>: a debug run pauses before each step with a
    /// breakpoint; with <paramref name="startStep"/> the run starts at that step.
    /// </summary>
    public void Start(Script script, bool isDebug, AbstractStep? startStep = null)
    {
        if (State != ExecutionState.Stopped)
        {
            throw new InvalidOperationException("A script is running already.");
        }

        var processor = new ScriptProcessor(script) { IsDebug = isDebug, StartStep = startStep };
        processor.StepStarted += (_, e) => OnMainThread(() => CurrentStepId = e.Step.Id);
        processor.Paused += (_, e) => OnMainThread(() =>
        {
            // A stop or a resume that came first wins.
            if (Processor == processor && processor.IsPaused)
            {
                CurrentStepId = e.Step.Id;
                State = ExecutionState.Paused;
            }
        });
        processor.Log += (_, e) => OnMainThread(() => _log.OnNext(e));
        var cancellation = new CancellationTokenSource();
        _cancellation = cancellation;
        Script = script;
        Processor = processor;
        State = ExecutionState.Running;
        Completion = Task.Run(() =>
        {
            Exception? error = null;
            try
            {
                processor.Run(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                error = e;
            }

            OnMainThread(() =>
            {
                Processor = null;
                Script = null;
                CurrentStepId = null;
                State = ExecutionState.Stopped;
                if (error is not null)
                {
                    _failed.OnNext(error);
                }
            });
        });
    }

    /// <summary>Pauses the run before its next step.</summary>
    public void Pause() => Processor?.Pause();

    /// <summary>Resumes a paused run.</summary>
    public void Continue() => Resume(p => p.Resume());

    /// <summary>Runs the step a paused run is at and pauses it again before the next one.</summary>
    public void NextStep() => Resume(p => p.Step());

    /// <summary>Stops the run; a paused one too.</summary>
    public void Stop() => _cancellation?.Cancel();

    private void Resume(Action<ScriptProcessor> resume)
    {
        if (State == ExecutionState.Paused && Processor is { } processor)
        {
            State = ExecutionState.Running;
            resume(processor);
        }
    }

    private static void OnMainThread(Action action) => RxApp.MainThreadScheduler.Schedule(action);
}
