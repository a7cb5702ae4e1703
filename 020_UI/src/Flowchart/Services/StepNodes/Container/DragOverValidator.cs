/*
 * Decides whether dragged activities may be dropped into a container node by checking each one
 * against the container's step. Validate runs a fixed list of rules in order and stops at the
 * first rule that fails. The rules require that the step can have children, that the type is
 * allowed there, that a sibling constraint is met, and that the activity is neither GoToStep nor
 * ReturnFromContainer.
 */
using BR.Logic;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Dependencies;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.StepNodes.Container;

internal class DragOverValidator
{
    private readonly ContainerNodeViewModel _container;
    private readonly List<Func<AbstractStep, IActivityInfo, bool>> _rules;

    internal DragOverValidator(ContainerNodeViewModel container)
    {
        _container = container;
        _rules = [IsAllChildrenAllowed, IsSpecifiedChildrenAllowed, IsNotVirtualChild];
    }

    /// <summary>
    /// An empty sequence passes. Any null entry, or any entry that fails the single-item check,
    /// rejects the whole drop.
    /// </summary>
    internal bool Validate(IEnumerable<IActivityInfo> activityInfos)
    {
        foreach (var info in activityInfos)
        {
            if (info is null || !Validate(info))
                return false;
        }

        return true;
    }

    internal bool Validate(IActivityInfo stepToDrop)
    {
        // Without a step there is nothing to check against, so every drop is refused.
        if (_container.Step is null)
            return false;

        foreach (var rule in _rules)
        {
            if (!rule(_container.Step, stepToDrop))
                return false;
        }
        return true;
    }

    private bool IsAllChildrenAllowed(AbstractStep parentStep, IActivityInfo stepToDrop)
        => parentStep.CanHasChilds;

    private bool IsSpecifiedChildrenAllowed(AbstractStep parentStep, IActivityInfo stepToDrop)
    {
        // A null AllowedChildren list places no limit, but a non-null empty list rejects every
        // type. For example, the list [A, B] with TypeName "A" passes.
        if (!(parentStep.AllowedChildren?.Any(x => x.ToString() == stepToDrop.TypeName) ?? true))
            return false;

        // The drop fails only when both sibling checks fail, so meeting either one is enough.
        if (!CheckPrecedingSteps(parentStep, stepToDrop) && !CheckSubsequentSteps(parentStep, stepToDrop))
            return false;

        return true;
    }

    private bool CheckPrecedingSteps(AbstractStep parentStep, IActivityInfo stepToDrop)
    {
        if (stepToDrop.AllowedPrecedingSiblings.Count == 0)
            return true;

        var last = (from s in parentStep.Childs
                    let step = s as ExecutableStep
                    where step is not null && stepToDrop.AllowedPrecedingSiblings.Contains(step.ActivityType.ToString())
                    select step).LastOrDefault();

        if (last is null)
            return false;

        return true;
    }

    private bool CheckSubsequentSteps(AbstractStep parentStep, IActivityInfo stepToDrop)
    {
        // Unlike the preceding check, only a null list is skipped here. A non-null empty list
        // finds no match and fails.
        if (stepToDrop.AllowedSubsequentSiblings is not null)
        {
            var first = (from s in parentStep.Childs
                         let step = s as ExecutableStep
                         where step is not null && stepToDrop.AllowedSubsequentSiblings.Contains(step.ActivityType.ToString())
                         select step).FirstOrDefault();

            if (first is null)
                return false;
        }

        return true;
    }

    private bool IsNotVirtualChild(AbstractStep parentStep, IActivityInfo stepToDrop)
    {
        if (stepToDrop.TypeName == typeof(GoToStep).ToString() || stepToDrop.TypeName == typeof(ReturnFromContainer).ToString())
            return false;

        return true;
    }
}
