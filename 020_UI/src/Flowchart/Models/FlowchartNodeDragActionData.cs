/*
 * Records a node's step placement before and after a drag. SetCurrentStepDataAsOld is called
 * before the move and SetCurrentStepDataAsNew after it. ToStepDragData then copies every value
 * into a FlowchartStepDragData. For container nodes, both snapshots also store the positions of
 * nested children, keyed by step Id.
 */
using BR.Logic.Steps.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Models;
internal sealed class FlowchartNodeDragActionData
{
    private readonly NodeViewModel _node;

    internal FlowchartNodeDragActionData(NodeViewModel node)
    {
        _node = node;
    }

    internal NodeViewModel Node { get => _node; }
    internal int OldLocalIndex { get; private set; }
    internal int NewLocalIndex { get; private set; }
    internal string OldParentStepID { get; private set; }
    internal string NewParentStepID { get; private set; }

    internal Vector2 OldPosition { get; private set; }
    internal Vector2 NewPosition { get; private set; }

    internal Dictionary<string, Vector2> ChildStepsOldPositionMap { get; private set; }
    internal Dictionary<string, Vector2> ChildStepsNewPositionMap { get; private set; }

    /// <summary>
    /// Compares parent Ids as strings. A move within the same parent that changes only the index
    /// gives false, and so does an instance where neither snapshot was taken, because both Ids are
    /// then null.
    /// </summary>
    internal bool IsParentChanged => OldParentStepID != NewParentStepID;

    internal void SetCurrentStepDataAsOld()
    {
        // With no step, nothing is recorded and the values stay as they were: zero indexes, null
        // Ids and zero vectors unless an earlier call set them.
        if (_node.Step is null) return;

        OldLocalIndex = _node.Step.Index;
        OldParentStepID = _node.Step.Parent.Id;
        OldPosition = new Vector2(_node.X, _node.Y);

        if (_node is ContainerNodeViewModel containerNode)
        {
            // Nested children without a step are skipped. ToDictionary throws if two children
            // share an Id. Plain nodes never fill this map, so it stays null for them.
            ChildStepsOldPositionMap = containerNode.NestedChildNodes
                .Where(n => n.Step is not null)
                .ToDictionary(n => n.Step.Id, n => new Vector2(n.X, n.Y));
        }
    }

    internal void SetCurrentStepDataAsNew()
    {
        if (_node.Step is null) return;

        NewLocalIndex = _node.Step.Index;
        NewParentStepID = _node.Step.Parent.Id;
        NewPosition = new Vector2(_node.X, _node.Y);

        if (_node is ContainerNodeViewModel containerNode)
        {
            ChildStepsNewPositionMap = containerNode.NestedChildNodes
                .Where(n => n.Step is not null)
                .ToDictionary(n => n.Step.Id, n => new Vector2(n.X, n.Y));
        }
    }

    /// <summary>
    /// The position maps are passed by reference, not cloned.
    /// </summary>
    internal FlowchartStepDragData ToStepDragData()
    {
        return new()
        {
            Step = _node.Step,
            OldLocalIndex = OldLocalIndex,
            NewLocalIndex = NewLocalIndex,
            OldParentStepID = OldParentStepID,
            NewParentStepID = NewParentStepID,
            OldPosition = OldPosition,
            NewPosition = NewPosition,
            ChildStepsOldPositionMap = ChildStepsOldPositionMap,
            ChildStepsNewPositionMap = ChildStepsNewPositionMap
        };
    }
}
