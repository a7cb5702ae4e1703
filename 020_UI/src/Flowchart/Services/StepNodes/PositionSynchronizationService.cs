/*
 * Keeps a node view model's position and its step model's flowchart position in sync in both
 * directions. Activate subscribes to drag-state changes and model position changes, and Deactivate
 * disposes those subscriptions. When a drag starts, a snapshot of the moving nodes' step data is
 * stored in _nodesDragData and is consumed when the drag ends. At drag end the node positions are
 * written to the steps without per-step notification, and one combined dragged event is raised
 * instead. A model position change moves the node, shifts its children by the same offset and
 * resizes the parent container.
 */
using BR.Logic;
using BR.Logic.Steps.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.StepNodes
{
    internal sealed class PositionSynchronizationService
    {
        private readonly NodeViewModel _node;
        private CompositeDisposable? _disposables;
        private IEnumerable<FlowchartNodeDragActionData>? _nodesDragData;

        internal PositionSynchronizationService(NodeViewModel node)
        {
            _node = node;
        }

        private AbstractStep? Step => _node.Step;
        private FlowchartViewModel Flowchart => _node.Flowchart;
        /// <summary>
        /// Nodes for which drag-and-drop operations are performed
        /// </summary>
        private IEnumerable<NodeViewModel> MovingNodes => _node.IsSelected ? Flowchart.SelectedNodes.Append(_node)
                    .Select(x => x.GetTopLevelSelectedParent() ?? x)
                    .Distinct() : Enumerable.Repeat(_node, 1);

        internal void Activate()
        {
            // The bag is created only if it is absent, so Deactivate disposes the subscriptions
            // from both bindings together.
            _disposables ??= [];
            BindViewModelToModelChanges(_disposables);
            BindModelToViewModelChanges(_disposables);
        }

        internal void Deactivate()
        {
            _disposables?.Dispose();
            _disposables = null;
        }

        /// <summary>
        /// Binding UI changes to step model
        /// </summary>
        private void BindViewModelToModelChanges(CompositeDisposable d)
        {
            // Skip(1) drops the value emitted on subscription, so only real drag start and end
            // transitions are handled.
            _node.WhenAnyValue(x => x.IsDragging)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => HandleDragStateChanged(_node.IsDragging, _node.IsDraggingOverContainer))
                .DisposeWith(d);
        }

        /// <summary>
        /// Binding model changes to ui
        /// </summary>
        private void BindModelToViewModelChanges(CompositeDisposable d)
        {
            if (Step is null)
                return;

            Step.WhenAnyValue(x => x.PositionOnFlowchart)
                .Skip(1)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(pos =>
                {
                    // A model value equal to the node's current coordinates is ignored, so writing
                    // the node's own position back to the step does not move the node again.
                    if (pos is null || (_node.X == pos.Value.X && _node.Y == pos.Value.Y))
                        return;

                    // Minimum positions are cleared on the node and on every nested child node
                    // before the move. They are recomputed relative to the parent afterwards.
                    _node.RemoveMinPos();
                    foreach (var child in _node.EnumerateNestedChildItems().OfType<NodeViewModel>())
                    {
                        child.RemoveMinPos();
                    }

                    var oldX = _node.X;
                    var oldY = _node.Y;
                    var newX = pos.Value.X;
                    var newY = pos.Value.Y;
                    // For example, a move from (100, 50) to (130, 40) gives a delta of (30, -10).
                    // The children are shifted by that delta so they keep their place inside the
                    // node.
                    var deltaX = (newX - oldX);
                    var deltaY = (newY - oldY);

                    _node.SetPosition(newX, newY);
                    _node.NodeDragService.ShiftChildItems(deltaX, deltaY);

                    _node.SetMinPosRelativeToParent();
                    foreach (var child in _node.EnumerateNestedChildItems().OfType<NodeViewModel>())
                    {
                        child.SetMinPosRelativeToParent();
                    }

                    _node.ParentContainerNode?.UpdateSize(true);
                })
                .DisposeWith(d);
        }

        private void HandleDragStateChanged(bool isDragging, bool isDraggingOverContainer)
        {
            // Drags over a container are skipped here, so no snapshot is taken and no notification
            // is sent for them.
            if (isDraggingOverContainer)
                return;

            if (isDragging)
            {
                // The list is materialized so that the old data captured now belongs to the same
                // objects that receive the new data at drag end. MovingNodes covers every selected
                // node reduced to its top-level selected parent, or just this node if it is not
                // selected.
                _nodesDragData = MovingNodes.Select(n => new FlowchartNodeDragActionData(n)).ToList();
                foreach (var nodeDragActionData in _nodesDragData)
                {
                    nodeDragActionData.SetCurrentStepDataAsOld();
                }
            }
            else
            {
                NotifyScriptOnFlowchartStepsMoved();
                _nodesDragData = null;
            }
        }

        /// <summary>
        /// Notifies the script engine about changes made by the user.
        /// This method collects the new step information and sends it to the script engine.
        /// </summary>
        private void NotifyScriptOnFlowchartStepsMoved()
        {
            if (_nodesDragData is null)
                return;

            foreach (var node in MovingNodes)
            {
                // Steps are updated without notification here because the single dragged event
                // below reports the whole move.
                SetStepPosition(node, notifyScript: false);
            }

            foreach (var nodeDragActionData in _nodesDragData)
            {
                nodeDragActionData.SetCurrentStepDataAsNew();
            }

            // If no node actually moved, no event is raised.
            if (_nodesDragData.All(x => x.OldPosition == x.NewPosition))
                return;

            var nodesDragData = _nodesDragData.Select(x => x.ToStepDragData());
            _node.Step?.RaiseFlowchartStepsDragged(nodesDragData);

            _nodesDragData = null;
        }

        internal void SetStepPosition(NodeViewModel node, bool notifyScript = true)
        {
            node.Step?.SetFlowchartStepPosition(new Vector2(node.X, node.Y), notifyScript);
            // A container's child steps are updated recursively, always without notification, even
            // when the top-level call notifies.
            if (node is ContainerNodeViewModel container)
            {
                foreach (var child in container.ChildNodes)
                    SetStepPosition(child, notifyScript: false);
            }
        }
    }
}
