using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BR.Logic;
using BR.Logic.Scripting.Base;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;
using ReactiveUI;
using DynamicData;

namespace UI.ViewModels.GoTo
{
    /// <summary>
    /// ViewModell for GoTo line. Stores stepId of source and target refering step. Provide recursive cascade properties update when the GoTo loop changes is set. 
    /// </summary>
    public sealed class GoToDependencyViewModel : ReactiveObject, IActivatableViewModel
    {
        private readonly ExecutableStep                     _sourceStep;
        private readonly ScriptWalker                       _scriptWalker;
        private readonly string                             _sourceParentId;        // records the StepId of the closest parent step (step from which the this step starts, MainScript or Group) at the time of creation
        private readonly string                             _targetParentId;
        private readonly int                                _sourceGlobalIndex;
        private readonly int?                               _targetGlobalIndex;
        private readonly AbstractStep                       _targetStep;
        private readonly ObservableAsPropertyHelper<string> _sourceParentIdHelper;
        private readonly ObservableAsPropertyHelper<string> _targetParentIdHelper;
        private readonly ObservableAsPropertyHelper<int>    _sourceGlobalIndexHelper;
        private readonly ObservableAsPropertyHelper<int?>   _targetGlobalIndexHelper;
        private readonly ObservableAsPropertyHelper<AbstractStep> _targetStepHelper;


        public GoToDependencyViewModel(ExecutableStep sourceStep, ScriptWalker scriptWalker)
        {
            _sourceStep = sourceStep;
            _scriptWalker = scriptWalker;
            this.Activator = new ViewModelActivator();

            // *** determine the parent steps at the time of creation ***
            _sourceParentId = _sourceStep.GetFirstNestingLevelParentStep().Id;

            // create reactive SourceStepObservable which republish new SourceStep values when SourceStep.targetId or .GlobalIndex is changed
            var sourceStepObservable = sourceStep.WhenAnyValue(x => x.GoToTargetId, x => x.GlobalIndex, (goToTargetId, _) => (goToTargetId, SourceStep, ScriptWalker))
                                                 .Replay(1);

            // *** update the parent steps when source step is changed

            // SourceParentIdObservable
            sourceStepObservable.Select(x => x.SourceStep.GetFirstNestingLevelParentStep().Id)
                                .ToProperty(this, nameof(SourceParentId), out _sourceParentIdHelper);

            // TargetStepObservable
            sourceStepObservable.Select(x => x.ScriptWalker?.AllSteps.Find(step => step.Id == x.SourceStep.GoToTargetId))
                                .ToProperty(this, nameof(TargetStep), out _targetStepHelper);


            // SourceGlobalIndexObservable
            sourceStepObservable.Select(x => x.SourceStep.GlobalIndex)
                                .ToProperty(this, nameof(SourceGlobalIndex), out _sourceGlobalIndexHelper);


            // create reactive TargetStepObservable which republish new TargetStep and its Index values when TargetStep.GlobalIndex is changed
            var targetStepObservable = this.WhenAnyValue(x => x.TargetStep, x => x.TargetStep.GlobalIndex, (step, _) => (step, ((int?)step?.GlobalIndex)))
                                           .Replay(1);

            // *** update the parent steps when target step is changed

            // TargetParentIdObservable
            targetStepObservable.Select(x => x.step?.GetFirstNestingLevelParentStep().Id)
                                .ToProperty(this, nameof(TargetParentId), out _targetParentIdHelper);

            // TargetGlobalIndexObservable
            targetStepObservable.Select(x => x.Item2)
                                .ToProperty(this, nameof(TargetGlobalIndex), out _targetGlobalIndexHelper);


            // *** when Target step se unset, clear the TargetStepId property ***

            ResetTargetStepPropertyCommand = ReactiveCommand.CreateFromTask<AbstractStep>(ResetTargetStepPropertyImplAsync);

            // Fires once per deleted step whose Id equals the current TargetStepId, so a
            // multi-step delete resets at most once for this link. TargetStepId is read when each
            // step is filtered, not at construction.
            var targetStepResetObservable = Observable.FromEventPattern<StepManipulationEventArgs>
                                                      (
                                                       handler => scriptWalker.Script.OnLogicManipulation += handler,
                                                       handler => scriptWalker.Script.OnLogicManipulation -= handler
                                                      )
                                                      .Select(x => x.EventArgs)
                                                      .OfType<DeleteStepsEventArgs>()
                                                      .SelectMany(x => x.Steps)
                                                      .Where(x => x.Id == TargetStepId);

            // Deleted steps go to the command rather than being handled inline, so the reset runs
            // through ReactiveCommand scheduling and error handling.
            targetStepResetObservable.InvokeCommand(this, x => x.ResetTargetStepPropertyCommand);

            
            // *** support disposables for observables ***

            this.WhenActivated(d =>
            {
                // Both observables use Replay(1) and only start publishing on Connect, so the
                // derived properties stay empty until the view model is activated. Deactivation
                // disconnects them again.
                sourceStepObservable.Connect()
                                    .DisposeWith(d);

                // This is connected after the source observable, so TargetStep already holds a
                // value when the target's parent and index are first computed.
                targetStepObservable.Connect()
                                    .DisposeWith(d);
            });
            
        }


        /// <summary>
        /// Stores the stepId of the closest parent step (step from which the this step starts, MainScript or Group). Cascade parent update when the source step is moved in/out of a group.
        /// </summary>
        public string SourceParentId => _sourceParentIdHelper.Value;
        /// <summary>
        /// Parent of the target step at the first nesting level. It is null while TargetStep is
        /// null and follows the target when it moves in or out of a group.
        /// </summary>
        public string TargetParentId => _targetParentIdHelper.Value;

        /// <summary>
        /// Stores the GlobalIndex of the source step. Cascade update when the source step is moved.
        /// </summary>
        public int SourceGlobalIndex => _sourceGlobalIndexHelper.Value;
        /// <summary>
        /// Null whenever TargetStep is null, so a missing target can be told apart from index 0.
        /// </summary>
        public int? TargetGlobalIndex => _targetGlobalIndexHelper.Value;

        public ExecutableStep       SourceStep          { get => _sourceStep; }
        /// <summary>
        /// Resolved by searching ScriptWalker.AllSteps for SourceStep.GoToTargetId. It is null when
        /// there is no walker or no match.
        /// </summary>
        public AbstractStep TargetStep => _targetStepHelper.Value;
        public string               SourceStepId        { get => _sourceStep.Id; }
        /// <summary>
        /// Null while TargetStep is unresolved, for example before activation or when no step has
        /// the referenced Id. A deletion event then matches only steps whose Id is null.
        /// </summary>
        public string               TargetStepId        { get => TargetStep?.Id; }

        /// <summary>
        /// Exposed as a property so the source observable's tuple can carry the walker along with
        /// the step.
        /// </summary>
        private ScriptWalker        ScriptWalker        { get => _scriptWalker; }


        public ViewModelActivator Activator { get; }

        private ReactiveCommand<AbstractStep, Unit> ResetTargetStepPropertyCommand { get; }

        /// <summary>
        /// Clears the GoTo target only if the stored "GUID" value still names the deleted step. If
        /// the link was retargeted in the meantime, it is left alone.
        /// </summary>
        private async Task ResetTargetStepPropertyImplAsync(AbstractStep deletedStep)
        {
            // A missing property or a null value gives null, and then nothing is cleared.
            var goToTargetPropValue = SourceStep.PropertyValues.FirstOrDefault(x => x.PropertyName == "GUID")?.Value?.ToString();

            if (goToTargetPropValue != null && goToTargetPropValue == deletedStep.Id)
            {
                // Setting "GUID" to null is expected to reach GoToTargetId, which re-evaluates
                // TargetStep to null through the source observable.
                SourceStep.SetPropertyValue("GUID", null);
            }
        }
    }
}
