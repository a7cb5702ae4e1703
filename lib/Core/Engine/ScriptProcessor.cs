using BR.BaseActivities;
using BR.Core;
using BR.Core.Base;
using BR.Core.Remote;
using BR.Engine;

namespace BR.Logic.Processor
{
    /// <summary>
    /// Runs a script: sets up its variables, then runs its steps in order, following containers,
    /// branches and go-tos, and reports each step and log line through its events.
    /// </summary>
    public class ScriptProcessor
    {
        private readonly Script _script;
        private readonly ManualResetEventSlim _resumed = new(true);
        private CancellationToken _cancellationToken;
        private volatile bool _pauseBeforeNextStep;

        public ScriptProcessor(Script script, Context? context = null)
        {
            _script = script;
            Context = context ?? new Context();
        }

        public Context Context { get; }

        /// <summary>When set, the run pauses before each step that has a breakpoint.</summary>
        public bool IsDebug { get; set; }

        public bool IsPaused => !_resumed.IsSet;

        /// <summary>
        /// When set, the run starts at this step of the script: the steps before it are skipped, and
        /// the containers that hold it are gone into without running their own activities (of
        /// branches, only the one that holds it runs).
        /// </summary>
        public AbstractStep? StartStep { get; set; }

        /// <summary>The step being run.</summary>
        public AbstractStep? CurrentStep { get; private set; }

        public event EventHandler<StepEventArgs>? StepStarted;

        public event EventHandler<StepEventArgs>? Paused;

        public event EventHandler<LogEventArgs>? Log;

        /// <summary>Pauses the run before its next step.</summary>
        public void Pause() => _resumed.Reset();

        public void Resume() => _resumed.Set();

        /// <summary>Resumes a paused run and pauses it again before its next step.</summary>
        public void Step()
        {
            _pauseBeforeNextStep = true;
            _resumed.Set();
        }

        /// <summary>
        /// Runs the script to its end. Throws <see cref="OperationCanceledException"/> when the token
        /// is cancelled and <see cref="StepExecutionException"/> when a step fails.
        /// </summary>
        public void Run(CancellationToken cancellationToken = default)
        {
            _cancellationToken = cancellationToken;
            _script.Renumber();
            foreach (var parameter in _script.Parameters)
            {
                if (Context.Contains(parameter.Name))
                {
                    continue;
                }

                var value = parameter.Value;
                if (value is null && !string.IsNullOrWhiteSpace(parameter.DefaultValueExpression))
                {
                    value = Evaluate(parameter.DefaultValueExpression);
                }

                Context.Set(parameter.Name, parameter.Type, value);
            }

            try
            {
                if (StartStep is null)
                {
                    RunBlock(_script.Logic);
                }
                else
                {
                    RunFrom(_script.Logic, PathTo(StartStep), 0);
                }
            }
            catch (GoToSignal signal)
            {
                throw new StepExecutionException(signal.Step, new InvalidOperationException($"The go-to target {signal.TargetId} is not a step of this container or of one around it."));
            }
            finally
            {
                CurrentStep = null;
            }
        }

        public object? Evaluate(string expression) => Coder.ExecuteExpression(expression, _script.AllNamespaces, Context);

        /// <summary>The containers from the script's top down to <paramref name="step"/>, which ends the list.</summary>
        private List<AbstractStep> PathTo(AbstractStep step)
        {
            var path = new List<AbstractStep>();
            for (var s = step; s != _script.Logic; s = s.Parent)
            {
                if (s is null)
                {
                    throw new ArgumentException($"The step {step.Representation} is not a step of this script.", nameof(StartStep));
                }

                path.Insert(0, s);
            }

            return path;
        }

        /// <summary>
        /// Runs the children of <paramref name="container"/> from the one on <paramref name="path"/>
        /// at <paramref name="level"/>: into that one when it holds the start step, then, unless it
        /// is a branch, the children after it.
        /// </summary>
        private void RunFrom(AbstractStep container, IReadOnlyList<AbstractStep> path, int level)
        {
            var next = path[level];
            var index = container.Childs.IndexOf(next);
            if (level == path.Count - 1)
            {
                RunBlock(container, index);
                return;
            }

            try
            {
                RunFrom(next, path, level + 1);
            }
            catch (GoToSignal signal) when (IndexOf(container.Childs, signal.TargetId) is var target && target >= 0)
            {
                RunBlock(container, target);
                return;
            }

            if (!(next is ExecutableStep e && typeof(BranchActivity).IsAssignableFrom(e.ActivityType)))
            {
                RunBlock(container, index + 1);
            }
        }

        /// <summary>Runs the children of <paramref name="container"/> from the <paramref name="first"/>; returns when one of them returns from it.</summary>
        private void RunBlock(AbstractStep container, int first = 0)
        {
            var steps = container.Childs;
            var i = first;
            while (i < steps.Count)
            {
                try
                {
                    if (RunStep(steps[i]) == Flow.Return)
                    {
                        return;
                    }

                    i++;
                }
                catch (GoToSignal signal) when (IndexOf(steps, signal.TargetId) is var target && target >= 0)
                {
                    i = target;
                }
            }
        }

        private static int IndexOf(IList<AbstractStep> steps, string? id)
        {
            for (var i = 0; i < steps.Count; i++)
            {
                if (steps[i].Id == id)
                {
                    return i;
                }
            }

            return -1;
        }

        private Flow RunStep(AbstractStep step)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            if (!step.EnableStatus || step is CommentStep)
            {
                return Flow.Next;
            }

            if ((IsDebug && step.HaveBreakPoint) || _pauseBeforeNextStep)
            {
                _pauseBeforeNextStep = false;
                Pause();
            }

            if (!_resumed.IsSet)
            {
                Paused?.Invoke(this, new StepEventArgs(step));
                _resumed.Wait(_cancellationToken);
            }

            CurrentStep = step;
            StepStarted?.Invoke(this, new StepEventArgs(step));
            try
            {
                switch (step)
                {
                    case PropertySet set:
                        BR.PropertyException.ThrowIfNull(set.VariableName, nameof(PropertySet.VariableName));
                        var value = Evaluate(set.Expression ?? "null");
                        Context.Set(set.VariableName!, value?.GetType() ?? typeof(object), value);
                        return Flow.Next;
                    case ExecutableStep executable:
                        return RunExecutable(executable);
                    case UnresolvedStep unresolved:
                        throw new TypeLoadException($"The activity {unresolved.TypeName} was not found.");
                    default:
                        return Flow.Next;
                }
            }
            catch (Exception e) when (e is not (GoToSignal or OperationCanceledException or StepExecutionException))
            {
                throw new StepExecutionException(step, e);
            }
        }

        private Flow RunExecutable(ExecutableStep step)
        {
            var activity = CreateActivity(step);
            if (activity is IRemoteActivity remote && remote.GetRemoteRuntimer(step.SelectedOptionId) is { } runtimer)
            {
                runtimer.Execute(activity, step.SelectedOptionId);
            }
            else
            {
                activity.Execute(step.SelectedOptionId);
            }
            foreach (var value in step.PropertyValues.Where(v => v.Property.IsOut && v.Property.IsUsedIn(step.SelectedOptionId)))
            {
                if (value.OutVariableName is { } variable)
                {
                    Context.Set(variable, value.Property.Type, value.Property.Info.GetValue(activity));
                }
            }

            switch (activity)
            {
                case ReturnFromContainer:
                    return Flow.Return;
                case GoToStep { IsJumpTaken: true } goTo:
                    throw new GoToSignal(step, goTo.GUID);
            }

            if (step.CanHasChilds)
            {
                RunChildren(step, activity);
            }

            return Flow.Next;
        }

        /// <summary>
        /// Runs the children of a container step. Branch children (then / else if / else, case /
        /// default) run the first one that is chosen; other children run in order.
        /// </summary>
        private void RunChildren(ExecutableStep step, Activity activity)
        {
            if (activity is TryCatch)
            {
                RunTryCatch(step);
                return;
            }

            if (!step.Childs.Any(c => c is ExecutableStep e && typeof(BranchActivity).IsAssignableFrom(e.ActivityType)))
            {
                RunBlock(step);
                return;
            }

            foreach (var branch in step.Childs.OfType<ExecutableStep>().Where(c => c.EnableStatus))
            {
                _cancellationToken.ThrowIfCancellationRequested();
                CurrentStep = branch;
                bool chosen;
                try
                {
                    chosen = CreateActivity(branch) is BranchActivity b && b.IsChosen(activity);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    throw new StepExecutionException(branch, e);
                }

                if (chosen)
                {
                    StepStarted?.Invoke(this, new StepEventArgs(branch));
                    RunBlock(branch);
                    return;
                }
            }
        }

        /// <summary>Runs the try branch; when one of its steps fails, the catch branch, with the error in a variable.</summary>
        private void RunTryCatch(ExecutableStep step)
        {
            var branches = step.Childs.OfType<ExecutableStep>().Where(c => c.EnableStatus).ToList();
            var tryBranch = branches.FirstOrDefault(c => c.ActivityType == typeof(Try));
            var catchBranch = branches.FirstOrDefault(c => c.ActivityType == typeof(Catch));
            try
            {
                if (tryBranch is not null)
                {
                    RunBlock(tryBranch);
                }
            }
            catch (StepExecutionException e) when (catchBranch is not null)
            {
                Context.Set(TryCatch.ExceptionVariable, typeof(Exception), e.InnerException);
                StepStarted?.Invoke(this, new StepEventArgs(catchBranch));
                RunBlock(catchBranch);
            }
        }

        private Activity CreateActivity(ExecutableStep step)
        {
            var activity = (Activity)Activator.CreateInstance(step.ActivityType)!;
            activity.CancellationToken = _cancellationToken;
            activity.Logger = new ActivityLogger(message => Log?.Invoke(this, new LogEventArgs(step, message)));
            foreach (var value in step.InPropertyValues.Where(v => v.Property.IsUsedIn(step.SelectedOptionId)))
            {
                object? raw;
                if (!string.IsNullOrWhiteSpace(value.Expression))
                {
                    raw = Evaluate(value.Expression);
                }
                else if (value.XPathSettings != null && value.Property.Type == typeof(string))
                {
                    raw = value.XPathSettings.XPath;
                }
                else
                {
                    raw = value.Value;
                }

                if (value.Property.IsRequired && (raw is null || raw is string { Length: 0 }))
                {
                    throw new PropertyException(value.PropertyName, $"The property {value.Property.ScreenName} is required.");
                }

                if (raw != null)
                {
                    value.Property.Info.SetValue(activity, ValueConverter.Convert(raw, value.Property.Type));
                }
            }

            return activity;
        }

        private enum Flow
        {
            Next,
            Return
        }

        /// <summary>Carries a go-to up to the container that holds its target.</summary>
        private sealed class GoToSignal(AbstractStep step, string? targetId) : Exception
        {
            public AbstractStep Step { get; } = step;

            public string? TargetId { get; } = targetId;
        }
    }

    public class StepEventArgs(AbstractStep step) : EventArgs
    {
        public AbstractStep Step { get; } = step;
    }

    public class LogEventArgs(AbstractStep step, string message) : EventArgs
    {
        public AbstractStep Step { get; } = step;

        public string Message { get; } = message;
    }

    /// <summary>A step that failed; the step's own error is the inner exception.</summary>
    public class StepExecutionException(AbstractStep step, Exception inner)
        : Exception($"Step {step.GlobalIndex} ({step.Representation}): {inner.Message}", inner)
    {
        public AbstractStep Step { get; } = step;
    }
}
