/*
 * Tracks a drag of flowchart nodes and, on release, moves their steps into the container under the
 * mouse. Activate sets up two subscriptions. When a node starts dragging over a container,
 * SetDraggableNodes snapshots the dragged set and the main node's start position. After that, each
 * drag position change recomputes the target container, updates the IsDragOver flags and
 * revalidates the candidates. Drop reads this shared state: if the target is invalid it snaps the
 * main node back, otherwise it moves each step and raises one global combined event on the root
 * step. It then clears the target, so Drop does nothing unless a drag-over pass ran first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;
using DynamicData;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using AbstractStep = BR.Logic.AbstractStep;

namespace UI.Flowchart.Services.Flowchart;

/// <summary>
/// Handles logic related to dragging and dropping flowchart nodes in a <see cref="Flowchart" />.
/// Main functions:
/// - Update <see cref="ContainerNodeViewModel.IsDragOver" />
/// - Handle node drop
/// </summary>
internal class DragAndDropService
{
    private readonly FlowchartViewModel _flowchart;
    /// <summary>
    /// Holds the events collected during one Drop; it is cleared at the start of each drop before
    /// new events are added.
    /// </summary>
    private readonly List<StepManipulationEventArgs> _stepManipulationEventArgs;

    private NodeViewModel? _mainDraggableNode;
    /// <summary>
    /// Used to snap the main node back when it is released over an invalid target.
    /// </summary>
    private Vector2 _mainDraggableNodePositionBeforeDrag;
    /// <summary>
    /// Holds only the outermost dragged nodes, ordered by step GlobalIndex; it is null until the
    /// first drag over a container.
    /// </summary>
    private IEnumerable<FlowchartNodeDragActionData>? _nodesDragData;
    /// <summary>
    /// Null when no drag is in progress; when no container is under the mouse it falls back to the
    /// root node.
    /// </summary>
    private ContainerNodeViewModel? _dragOverContainer;

    internal DragAndDropService(FlowchartViewModel flowchart)
    {
        _flowchart = flowchart;
        _stepManipulationEventArgs = new List<StepManipulationEventArgs>();
    }

    /// <summary>
    /// Only displayed containers take part in hit testing and in clearing flags.
    /// </summary>
    private IEnumerable<ContainerNodeViewModel> Containers =>
        _flowchart.Items
            .Where(x => x.IsDisplayed)
            .OfType<ContainerNodeViewModel>();

    internal void Activate(
        IObservable<IChangeSet<FlowchartItemViewModel>> itemsObservable,
        CompositeDisposable d)
    {
        // Position changes are ignored unless the moving node is over a container, so target
        // highlighting starts only after SetDraggableNodes has filled _nodesDragData.
        Observable
            .FromEventPattern<EventHandler, EventArgs>(
                handler => _flowchart.NodePositionChangedOnDrag += handler,
                handler => _flowchart.NodePositionChangedOnDrag -= handler)
            .Where(x => x.Sender is NodeViewModel { IsDraggingOverContainer: true })
            .Subscribe(x =>
            {
                SetDragOverContainer();
            })
            .DisposeWith(d);

        // Fires when a node's IsDraggingOverContainer becomes true, capturing the dragged set for
        // the drag that follows.
        itemsObservable
            .WhenAnyPropertyChanged(nameof(FlowchartItemViewModel.IsDraggingOverContainer))
            .Where(x => x is NodeViewModel)
            .Select(x => (NodeViewModel)x)
            .Where(node => node.IsDraggingOverContainer)
            .WithLatestFrom(Observable.Return(this))
            .Subscribe(x =>
            {
                var (node, service) = x;
                service.SetDraggableNodes(node);
            })
            .DisposeWith(d);
    }

    internal void Drop(Vector2 posOnCanvas)
    {
        if (_nodesDragData is null || _dragOverContainer is null)
        {
            return;
        }

        // An invalid target restores the pre-drag position and skips every step change.
        if (!_dragOverContainer.IsDragOverValid && _mainDraggableNode is not null)
        {
            _mainDraggableNode.SetPosition(
                _mainDraggableNodePositionBeforeDrag.X,
                _mainDraggableNodePositionBeforeDrag.Y);
            ResetDragOver();
            return;
        }

        _stepManipulationEventArgs.Clear();

        // GlobalIndex order keeps the dropped steps in their original relative order; nodes
        // without a step sort first.
        foreach (var nodeDragData in _nodesDragData.OrderBy(x => x.Node.Step?.GlobalIndex))
        {
            DropToContainer(_dragOverContainer, nodeDragData.Node, out var precedingReturnSteps);

            nodeDragData.SetCurrentStepDataAsNew();

            // Steps handed back by the container's DropSteps are reported as added steps, ahead of
            // this node's move event.
            if (precedingReturnSteps is not null)
            {
                var eventArgs = new AddStepsEventArgs
                {
                    ManipulatedSteps = precedingReturnSteps
                        .Select(s => new ManipulatedStep(s))
                        .ToList()
                };

                _stepManipulationEventArgs.Add(eventArgs);
            }

            // Only nodes whose parent changed produce a drag event; a node dropped back into its
            // own container adds nothing.
            if (nodeDragData.IsParentChanged)
            {
                var eventArgs = new FlowchartStepsDragEventArgs(new[]
                {
                    nodeDragData.ToStepDragData()
                });

                _stepManipulationEventArgs.Add(eventArgs);
            }
        }

        // All collected events are raised together as one global event from the root step.
        var complexEventArgs = new ComplexStepManipulationEventArgs(_stepManipulationEventArgs)
        {
            IsGlobalEvent = true
        };

        _flowchart.RootNode?.Step?.RaiseComplexStepManipulationEvent(complexEventArgs);

        ResetDragOver();
    }

    private void SetDraggableNodes(NodeViewModel mainDraggableNode)
    {
        _mainDraggableNode = mainDraggableNode;
        _mainDraggableNodePositionBeforeDrag = new Vector2(_mainDraggableNode.X, _mainDraggableNode.Y);

        // The dragged set is whatever the node drag service shifts, plus the main node itself.
        IEnumerable<NodeViewModel> nodesBeingDragged = mainDraggableNode.NodeDragService.ItemsToShift
            .OfType<NodeViewModel>()
            .Append(mainDraggableNode);

        _nodesDragData = nodesBeingDragged
            .Select(x =>
            {
                // Each node is replaced by the last entry of EnumerateParents(true) that is also
                // being dragged, and Distinct removes duplicates. For example, a container dragged
                // together with its child collapses into one entry, so the child moves only
                // through its container.
                return x.EnumerateParents(true).LastOrDefault(a => nodesBeingDragged.Contains(a)) ?? x;
            })
            .Distinct()
            .OrderBy(x => x.Step?.GlobalIndex)
            .Select(n => new FlowchartNodeDragActionData(n))
            .ToList();

        foreach (var nodeDragData in _nodesDragData)
        {
            // Records each step's pre-drag data so it can be compared after
            // SetCurrentStepDataAsNew in Drop, for instance to tell whether the parent changed.
            nodeDragData.SetCurrentStepDataAsOld();
        }
    }

    private void SetDragOverContainer()
    {
        if (_nodesDragData is null)
        {
            return;
        }

        IEnumerable<NodeViewModel> nodes = _nodesDragData.Select(x => x.Node);
        _dragOverContainer = GetDragOverContainer(nodes);

        if (_dragOverContainer is not null)
        {
            _dragOverContainer.IsDragOver = true;

            foreach (ContainerNodeViewModel container in Containers.Where(x => x != _dragOverContainer))
            {
                container.IsDragOver = false;
            }

            _flowchart.IsDragOver = false;
        }
        else
        {
            // With no container hit, the canvas is highlighted and the root node becomes the drop
            // target.
            _flowchart.IsDragOver = true;

            foreach (ContainerNodeViewModel container in Containers)
            {
                container.IsDragOver = false;
            }

            _dragOverContainer = _flowchart.RootNode;
        }

        // Runs on every position change, so IsDragOverValid is current when Drop reads it.
        ValidateContainersForDrop(nodes);
    }

    private void ResetDragOver()
    {
        foreach (ContainerNodeViewModel container in Containers)
        {
            container.IsDragOver = false;
        }

        _flowchart.IsDragOver = false;

        _dragOverContainer = null;
    }

    private ContainerNodeViewModel? GetDragOverContainer(IEnumerable<NodeViewModel> nodesBeingDragged, Vector2 posOnCanvas)
        => Containers
            .Where(c => !nodesBeingDragged.Contains(c) &&
                        nodesBeingDragged.OfType<ContainerNodeViewModel>()
                            .All(ntd => !ntd.NestedChildNodes.Contains(c)) &&
                        c.BoundsContains(posOnCanvas, 0))
            .OrderBy(x => x.ZIndex)
            .LastOrDefault();

    /// <summary>
    /// Excludes the dragged nodes and every container nested inside a dragged container, so nothing
    /// can be dropped into itself. Among the remaining containers under the mouse, the highest
    /// ZIndex wins.
    /// </summary>
    private ContainerNodeViewModel? GetDragOverContainer(IEnumerable<NodeViewModel> nodesBeingDragged)
        => Containers
            .Where(c => !nodesBeingDragged.Contains(c) &&
                        nodesBeingDragged.OfType<ContainerNodeViewModel>()
                            .All(ntd => !ntd.NestedChildNodes.Contains(c)) &&
                        c.IsMouseWithinBounds)
            .OrderBy(x => x.ZIndex)
            .LastOrDefault();

    private void DropToContainer(
        ContainerNodeViewModel dragOverContainer,
        NodeViewModel nodeToDrop,
        out List<AbstractStep>? precedingReturnSteps)
    {
        precedingReturnSteps = null;

        // Dropping into the current parent, an invalid target, or a missing step only refreshes
        // the container's size.
        if (dragOverContainer == nodeToDrop.ParentContainerNode ||
            !dragOverContainer.IsDragOverValid ||
            dragOverContainer.Step is null ||
            nodeToDrop.Step is null)
        {
            dragOverContainer.UpdateSize(true);
            return;
        }

        nodeToDrop.IsBeingDropped = true;
        nodeToDrop.IsDragging = false;

        // Make NodeToDrop a child of the DragOverContainer first, so it knows its new parent
        // when its step is dropped
        dragOverContainer.AddNodeBeingDropped(nodeToDrop);

        // Update the Step itself
        AbstractStep nodeStepToDrop = nodeToDrop.Step;
        // The step is removed from its old place in the script before the container inserts it.
        _flowchart.Script?.DeleteSteps(new[] { nodeStepToDrop }, false);
        dragOverContainer.DropSteps(new[] { nodeStepToDrop }, out precedingReturnSteps);
        nodeToDrop.ArrowsGenerator?.UpdateArrowsAsync();
    }

    private void ValidateContainersForDrop(IEnumerable<NodeViewModel> nodesBeingDragged)
    {
        // The root node is always validated because it is the fallback target.
        var containersToValidate = Containers.Where(x => x.IsMouseWithinBounds).Append(_flowchart.RootNode);

        foreach (ContainerNodeViewModel container in containersToValidate)
        {
            // Nodes without a step are skipped.
            var activityInfo = nodesBeingDragged
                .Where(x => x.Step is not null)
                .Select(x => BR.Dependencies.Builders.ActivityInfo.FromAbstractStep(x.Step!)!);

            container.ValidateDragOver(activityInfo.Cast<BR.Dependencies.IActivityInfo>());
        }
    }
}
