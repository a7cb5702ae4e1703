/*
 * Moves the items that travel with a dragged node, and keeps their minimum positions and the sizes
 * of parent containers in step with the drag. Activate subscribes to the node's property and
 * bounds events. When a drag starts, the service snapshots the items to shift and suspends path
 * updates for arrows that lie inside that set. Each later position change shifts the snapshot by
 * the same offset and resizes parent containers. Each change of a drag flag recomputes minimum
 * positions according to the drag state. Deactivate detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.StepNodes;

internal sealed class NodeDragService(NodeViewModel node)
{
    /// <summary>
    /// Builds a fresh list on every read, unlike the snapshot taken at drag start, so it follows
    /// the current selection.
    /// </summary>
    internal IEnumerable<FlowchartItemViewModel> ItemsToShift => EnumerateItemsToShift();
    private readonly NodeViewModel _node = node;
    /// <summary>
    /// Snapshot taken when a drag starts. It stays null until the first drag and is not cleared on
    /// drop, so the drop handlers that resume arrows and reset minimum positions work on the same
    /// items.
    /// </summary>
    private IEnumerable<FlowchartItemViewModel>? _itemsToShift;
    /// <summary>
    /// Dragging over a container wins over the other states. Multi-select needs this node and at
    /// least one other node to be selected. Any other active drag is regular.
    /// </summary>
    private NodeDragState DragState =>
        _node.IsDragging == false && _node.IsDraggingOverContainer == false
            ? NodeDragState.None
            : _node.IsDraggingOverContainer
                ? NodeDragState.DragOverContainer
                : _node.IsSelected && _node.Flowchart.Nodes.Any(n => n != _node && n.IsSelected)
                    ? NodeDragState.MultiSelectDrag
                    : NodeDragState.RegularDrag;

    internal void Activate(CompositeDisposable d)
    {
        _node.PropertyChanged += HandleNodePropertyChanged;
        _node.BoundsChanged += HandleNodePositionChanged;
    }

    internal void Deactivate()
    {
        _node.PropertyChanged -= HandleNodePropertyChanged;
        _node.BoundsChanged -= HandleNodePositionChanged;
    }

    internal void ShiftChildItems(float xChange, float yChange)
    {
        var items = _node.EnumerateNestedChildItems();
        ShiftItems(items, xChange, yChange);
    }

    private void HandleNodePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NodeViewModel.IsDragging))
        {
            if (_node.IsDragging == true)
            {
                // The snapshot must exist before the arrow suspension below, because that step
                // reads it. On drop, the same arrows are resumed.
                PrepareItemsToShift();
                SetSuspendStateOfPathUpdateForDraggableArrows(true);
            }
            else
            {
                SetSuspendStateOfPathUpdateForDraggableArrows(false);
            }

            UpdateMinPosOnDragStateChanged();
        }

        if (e.PropertyName == nameof(NodeViewModel.IsDraggingOverContainer))
        {
            UpdateMinPosOnDragStateChanged();
        }
    }

    private void HandleNodePositionChanged(object? sender, Models.BoundsChangedEventArgs e)
    {
        // Skips size-only bound changes, moves made while this node is not being dragged, and
        // events that come before any snapshot exists.
        if (
            _node.IsDragging == false // we don't have to use the service if the ItemsViewModel just moved the position of the node by group drag
            || e.IsPositionChanged == false
            || _itemsToShift is null
        )
        {
            return;
        }

        float oldX = e.OldX;
        float oldY = e.OldY;
        float x = e.NewX;
        float y = e.NewY;

        // Example: a move from (10, 20) to (15, 18) gives an offset of (5, -2), which is added to
        // every item in the snapshot.
        float xChange = x - oldX;
        float yChange = y - oldY;

        ShiftItems(_itemsToShift, xChange, yChange);
        if (_node.IsDraggingOverContainer == false)
        {
            UpdateParentContainersSizes();
        }
    }

    private IEnumerable<FlowchartItemViewModel> GetItemsToShiftInRegularMode()
    {
        return _node.EnumerateNestedChildItems();
    }

    private IEnumerable<FlowchartItemViewModel> GetItemsToShiftInMultiSelectionMode()
    {
        // While over a container, only selected nodes that allow it are carried. This query is
        // lazy and is re-run by each Contains call below.
        IEnumerable<NodeViewModel> selectedNodes =
            _node.IsDraggingOverContainer
                ? _node.Flowchart.SelectedNodes.Where(n => n.AllowDragOverContainer)
                : _node.Flowchart.SelectedNodes;
        foreach (var selectedNode in selectedNodes)
        {
            // The dragged node is skipped because its own bounds change is what triggers the
            // shift.
            if (selectedNode != _node)
            {
                yield return selectedNode;
            }
            foreach (var item in selectedNode.EnumerateNestedChildItems())
            {
                // Selected children are yielded in their own turn. Grandchildren under a selected
                // child can still appear twice, and the Distinct in EnumerateItemsToShift removes
                // those.
                if (selectedNodes.Contains(item))
                {
                    continue;
                }
                yield return item;
            }
        }
    }

    private void ShiftItems(
        IEnumerable<FlowchartItemViewModel> itemsToShift,
        float xChange,
        float yChange
    )
    {
        foreach (var item in itemsToShift)
        {
            item.AddToPosition(xChange, yChange);
        }
    }

    private void PrepareItemsToShift()
    {
        _itemsToShift = EnumerateItemsToShift();
    }

    private IEnumerable<FlowchartItemViewModel> EnumerateItemsToShift()
    {
        if (_node.IsSelected)
        {
            // Distinct stops an item from being shifted twice by one move. ToList freezes the set,
            // so selection changes during a drag don't alter it.
            return GetItemsToShiftInMultiSelectionMode().Distinct().ToList();
        }
        else
        {
            return GetItemsToShiftInRegularMode().Distinct().ToList();
        }
    }

    private void UpdateMinPosOnDragStateChanged()
    {
        if (_itemsToShift is null)
        {
            return;
        }
        var dragState = DragState;

        var nodesToShift = _itemsToShift.OfType<NodeViewModel>().Where(n => n.ParticipatesInReposition);

        if (dragState == NodeDragState.RegularDrag)
        {
            UpdateMinPosOnRegularDrag(nodesToShift);
            return;
        }

        if (dragState == NodeDragState.MultiSelectDrag)
        {
            UpdateMinPosOnMultiSelectDrag(nodesToShift);
            return;
        }

        if (dragState == NodeDragState.DragOverContainer)
        {
            UpdateMinPosOnDragOverContainer(nodesToShift);
            return;
        }

        if (dragState == NodeDragState.None)
        {
            UpdateMinPosOnNoDrag(nodesToShift);
        }
    }

    /// <summary>
    /// Only the carried nodes lose their limit; the dragged node keeps its own minimum position.
    /// </summary>
    private void UpdateMinPosOnRegularDrag(IEnumerable<NodeViewModel> nodesToShift)
    {
        foreach (var item in nodesToShift)
        {
            item.RemoveMinPos();
        }
    }

    private void UpdateMinPosOnMultiSelectDrag(IEnumerable<NodeViewModel> nodesToShift)
    {
        var allNodes = nodesToShift.Append(_node);

        // Each selected node is replaced by its top-level selected parent, if it has one, and
        // paired with its horizontal and vertical distance from its minimum position.
        var all = allNodes
            .Where(n => n.IsSelected)
            .Select(n => n.GetTopLevelSelectedParent() ?? n)
            .Select(n => (Node: n, DistanceX: MathF.Abs(n.MinX - n.X), DistanceY: MathF.Abs(n.MinY - n.Y)));
        // Nodes with an infinite distance sort first; otherwise the smallest distance wins.
        // Example: distances of 3 and 7 pick the node at 3. The X and Y anchors may be different
        // nodes.
        var nodeWithShortestXDistance = all.OrderByDescending(x => float.IsInfinity(x.DistanceX)).ThenBy(x => x.DistanceX).First().Node;
        var nodeWithShortestYDistance = all.OrderByDescending(x => float.IsInfinity(x.DistanceY)).ThenBy(x => x.DistanceY).First().Node;

        nodeWithShortestXDistance.SetMinPosRelativeToParent();
        if (nodeWithShortestXDistance != nodeWithShortestYDistance)
        {
            nodeWithShortestYDistance.SetMinPosRelativeToParent();
        }

        foreach (var item in allNodes)
        {
            if (item != nodeWithShortestXDistance && item != nodeWithShortestYDistance)
            {
                item.SetMinPosRelativeToParent();
            }
            // Each node's minimum keeps the same offset from the anchor's minimum as its position
            // has from the anchor. Example: anchor X 100 with MinX 40, and item X 130, give a minX
            // of 70.
            var minX = nodeWithShortestXDistance.MinX + (item.X - nodeWithShortestXDistance.X);
            var minY = nodeWithShortestYDistance.MinY + (item.Y - nodeWithShortestYDistance.Y);

            item.SetMinPos(minX, minY);
        }
    }

    private void UpdateMinPosOnDragOverContainer(IEnumerable<NodeViewModel> nodesToShift)
    {
        foreach (var item in nodesToShift.Append(_node))
        {
            item.RemoveMinPos();
        }
    }

    private void UpdateMinPosOnNoDrag(IEnumerable<NodeViewModel> nodesToShift)
    {
        foreach (var item in nodesToShift.Append(_node))
        {
            item.SetMinPosRelativeToParent();
        }
    }

    private void UpdateParentContainersSizes()
    {
        if (DragState == NodeDragState.MultiSelectDrag)
        {
            List<ContainerNodeViewModel> parentsAlreadyAddedToList = new();
            // Works upward from each selected node, latest GlobalIndex first, collecting each
            // non-root parent container once.
            var selectedNodes = _node.Flowchart.SelectedNodes.OrderByDescending(x => x.GlobalIndex).ToList();
            while (selectedNodes.Any())
            {
                for (int i = 0; i < selectedNodes.Count; i++)
                {
                    var parentNode = selectedNodes[i].ParentContainerNode;

                    // An entry is dropped when it reaches the root, a parent already collected, or
                    // a selected parent. Otherwise it is replaced by its parent, so every entry
                    // climbs until it is dropped and the loop ends.
                    if (parentNode == null
                        || parentNode.IsRoot
                        || parentsAlreadyAddedToList.Contains(parentNode)
                        || selectedNodes.Contains(parentNode)
                    )
                    {
                        selectedNodes.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        parentsAlreadyAddedToList.Add(parentNode);
                        selectedNodes[i] = parentNode;
                    }
                }
            }

            foreach (var parent in parentsAlreadyAddedToList)
            {
                parent.UpdateSize(false);
            }
        }
        else
        {
            // Outside multi-select, only the direct parent container is resized.
            _node.ParentContainerNode?.UpdateSize(true);
        }
    }

    private void SetSuspendStateOfPathUpdateForDraggableArrows(bool suspend)
    {
        if (_itemsToShift is null)
        {
            return;
        }

        IEnumerable<NodeViewModel> draggableNodes = _itemsToShift.OfType<NodeViewModel>();
        // Only arrows whose start and end are both attached to nodes in the snapshot are affected,
        // since both of their ends move with the drag.
        IEnumerable<ArrowViewModel> draggableArrows = _itemsToShift
            .OfType<ArrowViewModel>()
            .Where(a =>
                a.StartArrowConnector.AttachedNode is not null
                && draggableNodes.Contains(a.StartArrowConnector.AttachedNode)
            )
            .Where(a =>
                a.EndArrowConnector.AttachedNode is not null
                && draggableNodes.Contains(a.EndArrowConnector.AttachedNode)
            );
        foreach (var arrow in draggableArrows)
        {
            arrow.SuspendArrowPathUpdate = suspend;
        }
    }
}
