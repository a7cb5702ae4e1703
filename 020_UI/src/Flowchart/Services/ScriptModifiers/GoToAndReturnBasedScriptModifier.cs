/*
 * Keeps a script's GoTo and Return steps in line with arrows that the user attaches to or detaches
 * from a node's connector. ModifyScriptToMatchArrow picks a slot (a parent step plus a child
 * index), then inserts, replaces, retargets or removes a GoTo or ReturnFromContainer step at that
 * slot. Each add, insert, remove and target change is recorded in a shared list. That list is
 * cleared at the start of every call, and its records are then raised on the root step as one
 * global complex manipulation event. By default the slot is right after the start node's step in
 * its parent container, and subclasses move it by overriding the two position methods.
 */
using BR.Logic;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using BR.Core.Base;
using BR.BaseActivities;

namespace UI.Flowchart.Services.ScriptModifiers;

internal class GoToAndReturnBasedScriptModifier<TNodeConnectorViewModel> : NodeConnectorScriptModifier<TNodeConnectorViewModel>
        where TNodeConnectorViewModel : NodeConnectorViewModel
{
    /// <summary>
    /// Holds the records of the current ModifyScriptToMatchArrow call only, so records from an
    /// earlier arrow are never raised again.
    /// </summary>
    private readonly List<StepManipulationEventArgs> _stepManipulationEventArgs;

    internal GoToAndReturnBasedScriptModifier(NodeViewModel node) : base(node)
    {
        _stepManipulationEventArgs = new List<StepManipulationEventArgs>();
    }

    private protected override void ModifyScriptToMatchArrow(NodeViewModel startNode, NodeViewModel? endNode)
    {
        _stepManipulationEventArgs.Clear();

        // A null end node means the arrow was detached.
        if (endNode == null) // Delete GoTo or Set Return
        {
            if (GetReturnStepPosition(startNode) is StepPosition stepPosition)
            {
                // If the slot is marked last in its parent and the start node has no output
                // connections left, a GoTo or Return found at the slot is removed; otherwise a
                // Return is put at the slot.
                if (stepPosition.IsLastInParent && startNode!.OutputConnections.Count == 0)
                {
                    DeleteNextGoToOrReturnStep(stepPosition);
                }
                else
                {
                    SetReturnStepAt(stepPosition);
                }
            }
        }
        else // Delete Return or Set GoTo
        {
            // An end node without a step leaves the script unchanged.
            if (GetGoToStepPosition(startNode) is StepPosition stepPosition && endNode.Step != null)
            {
                SetGoToStepAt(stepPosition, endNode.Step);
            }
        }

        // Nothing is raised when no change was made, for example when the slot already held a
        // Return.
        if (_stepManipulationEventArgs.Count > 0)
        {
            ComplexStepManipulationEventArgs stepManipulationEventArgs = new(_stepManipulationEventArgs) { IsGlobalEvent = true };
            _node.Flowchart.RootNode?.Step?.RaiseComplexStepManipulationEvent(stepManipulationEventArgs);
        }
    }

    /// <summary>
    /// Ensures that a Return sits at the slot. Nothing happens when the slot is past the last child
    /// or already holds a Return. A GoTo there is replaced, and any other step is kept and shifted
    /// down, for example children [A, B] with index 1 become [A, Return, B].
    /// </summary>
    private void SetReturnStepAt(StepPosition stepPosition)
    {
        AbstractStep? stepParent = stepPosition.ParentStep;

        AbstractStep? existingStep = GetStepAt(stepPosition);
        var existingExecutableStep = existingStep as ExecutableStep;
        var isExistingStepReturn = (existingStep as ExecutableStep)?.ActivityType == typeof(ReturnFromContainer);
        var isExistingStepGoTo = existingExecutableStep?.ActivityType == typeof(GoToStep);

        if (existingStep == null || isExistingStepReturn)
        {
            return;
        }

        if (isExistingStepGoTo)
        {
            // Removing the GoTo first frees the index, so the Return takes its place instead of
            // landing in front of it.
            RemoveStep(existingStep);
        }

        AbstractStep newReturnStep = StepFactory.Create(new ReturnFromContainer());
        InsertStep(stepParent, newReturnStep, stepPosition.ChildIndex);
    }

    /// <summary>
    /// Makes execution jump from the slot to arrowTargetStep, adding a GoTo only where falling
    /// through would not reach the target.
    /// </summary>
    private void SetGoToStepAt(StepPosition stepPosition, AbstractStep arrowTargetStep)
    {
        AbstractStep? parentStep = stepPosition.ParentStep;

        var targetId = arrowTargetStep.Id;

        AbstractStep? existingStep = GetStepAt(stepPosition);
        // The target already sits at the slot, so execution reaches it without a GoTo.
        if (existingStep == arrowTargetStep)
        {
            return;
        }

        if (existingStep == null) // The Go to step is last, so create it
        {
            AbstractStep lastGoToStep = StepFactory.Create(new GoToStep { GUID = targetId });
            AddStep(parentStep, lastGoToStep);
            return;
        }

        var existingExecutableStep = existingStep as ExecutableStep;
        var isExistingStepGoTo = existingExecutableStep?.ActivityType == typeof(GoToStep);
        var isExistingStepReturn = existingExecutableStep?.ActivityType == typeof(ReturnFromContainer);

        // For example, with children [A, GoTo, T], slot index 1 and target T, removing the GoTo
        // lets A fall straight through to T.
        var stepAfterExistingStep = GetStepAt(stepPosition, indexAddition: 1);
        // There is go to/return step right before arrow target step, so just remove existingStep
        if (stepAfterExistingStep == arrowTargetStep && (isExistingStepReturn || isExistingStepGoTo))
        {
            RemoveStep(existingStep);
            return;
        }

        // After the Return is removed, control continues to the insertion below, so a new GoTo
        // takes the Return's index.
        if (isExistingStepReturn) // Instead of Go to, there is Return. Remove Return
        {
            RemoveStep(existingStep);
        }
        else if (isExistingStepGoTo) // Instead of Go to there is another go to. Just change its link id
        {
            SetGoToStepTargetId(existingExecutableStep!, targetId);
            return;
        }

        // Reached when the slot holds an ordinary step or a Return that was just removed; the GoTo
        // is inserted before that step, which moves down one index.
        var goToStep = StepFactory.Create(new GoToStep { GUID = targetId });
        InsertStep(parentStep, goToStep, stepPosition.ChildIndex);
    }

    /// <summary>
    /// Removes the step at the slot only if it is a GoTo or a Return; an empty slot or any other
    /// step is left alone.
    /// </summary>
    private void DeleteNextGoToOrReturnStep(StepPosition stepPosition)
    {
        if (GetStepAt(stepPosition) is not ExecutableStep existingStep)
        {
            return;
        }

        var isExistingStepGoTo = existingStep.ActivityType == typeof(GoToStep);
        var isExistingStepReturn = existingStep.ActivityType == typeof(ReturnFromContainer);

        if (isExistingStepGoTo || isExistingStepReturn)
        {
            RemoveStep(existingStep);
        }
    }

    /// <summary>
    /// Returns null when the index reaches the child count, for example 3 children with ChildIndex
    /// 2 and indexAddition 1 give index 3 and so null.
    /// </summary>
    private AbstractStep? GetStepAt(StepPosition stepPosition, int indexAddition = 0)
    {
        AbstractStep parent = stepPosition.ParentStep;
        var index = stepPosition.ChildIndex + indexAddition;
        return parent.Childs.Count <= index ? null : parent.Childs[index];
    }

    /// <summary>
    /// The default slot is in the start node's parent container, just after the start node's step
    /// (its Index + 1), or index 0 when the node has no step. A null result, returned when there is
    /// no parent container step, makes ModifyScriptToMatchArrow change nothing.
    /// </summary>
    internal virtual StepPosition? GetGoToStepPosition(NodeViewModel startNode)
    {
        if (startNode.ParentContainerNode?.Step is not AbstractStep goToParentStep)
        {
            return null;
        }

        var index = startNode.Step != null ? startNode.Step.Index + 1 : 0;
        return new StepPosition(goToParentStep, index);
    }

    /// <summary>
    /// Uses the same slot as a GoTo but is separately overridable.
    /// </summary>
    internal virtual StepPosition? GetReturnStepPosition(NodeViewModel startNode)
    {
        return GetGoToStepPosition(startNode);
    }

    /// <summary>
    /// Appends the step at the end of the parent's children and records the addition.
    /// </summary>
    private void AddStep(AbstractStep? parentStep, AbstractStep childStep)
    {
        parentStep.Add(childStep, false);
        _stepManipulationEventArgs.Add(new AddStepsEventArgs
        {
            ManipulatedSteps = new List<ManipulatedStep> { new ManipulatedStep(childStep) }
        });
    }

    private void InsertStep(AbstractStep parentStep, AbstractStep childStep, int childIndex)
    {
        parentStep.Insert(childIndex, new[] { childStep }, false);
        _stepManipulationEventArgs.Add(new AddStepsEventArgs
        {
            ManipulatedSteps = new List<ManipulatedStep> { new ManipulatedStep(childStep) }
        });
    }

    /// <summary>
    /// Records the deletion, then deletes through the flowchart's script rather than through the
    /// parent step.
    /// </summary>
    private void RemoveStep(AbstractStep step)
    {
        _stepManipulationEventArgs.Add(new DeleteStepsEventArgs
        {
            DeletededSteps = new List<ManipulatedStep> { new ManipulatedStep(step) }
        });
        _node.Flowchart.Script?.DeleteSteps(new[] { step }, false);
    }

    /// <summary>
    /// Retargets an existing GoTo by changing its input property value flagged
    /// IsGoToTargetSelector. Nothing is changed when there is no such value or it already equals
    /// targetId. The record keeps the expression and XPath settings unchanged on both sides and is
    /// marked non-global.
    /// </summary>
    private void SetGoToStepTargetId(ExecutableStep goToStep, string targetId)
    {
        StepPropertyValue? goToTargetSelectorPropertyValue = goToStep.InPropertyValues.FirstOrDefault(x => x.Property.IsGoToTargetSelector);
        if (goToTargetSelectorPropertyValue == null || Equals(goToTargetSelectorPropertyValue.Value, targetId))
        {
            return;
        }

        _stepManipulationEventArgs.Add(new PropertyValueChangeEventArgs
        {
            Step = goToStep,
            StepPropertyValue = goToTargetSelectorPropertyValue,
            OldValue = goToTargetSelectorPropertyValue.Value!,
            OldExpression = goToTargetSelectorPropertyValue.Expression,
            OldXPathSettings = goToTargetSelectorPropertyValue.XPathSettings,
            NewValue = targetId,
            NewExpression = goToTargetSelectorPropertyValue.Expression,
            NewXPathSettings = goToTargetSelectorPropertyValue.XPathSettings,
            IsGlobalEvent = false
        });

        goToTargetSelectorPropertyValue.SetValue(targetId, false);
    }
}
