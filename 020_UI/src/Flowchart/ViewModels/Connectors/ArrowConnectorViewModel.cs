using System.Numerics;
using System.Reactive;
using ReactiveUI;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors;

/// <summary>
/// One end of an arrow. The user drags it: it leaves its node when dragged farther than
/// <see cref="DetachDistance"/>, and is attached to the node it is released over. Such changes
/// are reported to the arrow's source node (<see cref="NodeViewModel.ConnectionChangedByUser"/>),
/// whose script modifiers edit the script.
/// </summary>
public sealed class ArrowConnectorViewModel : ConnectorViewModel
{
    internal const float DetachDistance = 15;

    private NodeViewModel? _attachedNode;
    private bool _isDragging;

    internal ArrowConnectorViewModel(ArrowViewModel arrow, bool isStart)
        : base(arrow.Flowchart)
    {
        Arrow = arrow;
        IsStart = isStart;
        MoveOnDragCommand = ReactiveCommand.Create<Vector2>(MoveOnDrag);
    }

    public ArrowViewModel Arrow { get; }

    public bool IsStart { get; }

    public ArrowConnectorViewModel OppositeConnector => IsStart ? Arrow.EndArrowConnector : Arrow.StartArrowConnector;

    public NodeViewModel? AttachedNode
    {
        get => _attachedNode;
        private set
        {
            this.RaiseAndSetIfChanged(ref _attachedNode, value);
            this.RaisePropertyChanged(nameof(IsAttached));
        }
    }

    public bool IsAttached => AttachedNode is not null;

    public override bool Display => Arrow.Display;

    /// <summary>Set by the view while the user drags this end; releasing it attaches it to the node under it.</summary>
    public bool IsDragging
    {
        get => _isDragging;
        set
        {
            var wasDragging = _isDragging;
            this.RaiseAndSetIfChanged(ref _isDragging, value);
            if (wasDragging && !value)
                CompleteDrag();
        }
    }

    /// <summary>Moves the end to the pointer's position on the canvas.</summary>
    public ReactiveCommand<Vector2, Unit> MoveOnDragCommand { get; }

    /// <summary>Attaches the end to the node, without editing the script.</summary>
    public void Attach(NodeViewModel node)
    {
        if (AttachedNode == node)
            return;

        AttachedNode?.RemoveConnection(this);
        AttachedNode = node;
        node.AddConnection(this);
        Arrow.UpdateConnectorPositions();
    }

    /// <summary>Detaches the end from its node, without editing the script.</summary>
    public void Detach()
    {
        if (AttachedNode is null)
            return;

        AttachedNode.RemoveConnection(this);
        AttachedNode = null;
    }

    private void MoveOnDrag(Vector2 position)
    {
        CenterPosOnCanvas = position;
        foreach (var node in Flowchart.Nodes)
            node.IsAnyConnectorAttachingToStep = node == FindNodeUnder(position);

        if (AttachedNode is { } node2 && !node2.GetBounds().Contains(position, DetachDistance))
        {
            Detach();
            NotifySourceNode(ConnectionAction.Detached, node2);
        }

        Arrow.RecalculatePath();
    }

    private void CompleteDrag()
    {
        foreach (var node in Flowchart.Nodes)
            node.IsAnyConnectorAttachingToStep = false;

        if (AttachedNode is not null)
        {
            Arrow.UpdateConnectorPositions();
            return;
        }

        if (FindNodeUnder(CenterPosOnCanvas) is { } target)
        {
            Attach(target);
            NotifySourceNode(ConnectionAction.Attached, target);
        }
    }

    /// <summary>The top-most displayed node under the point; a start node takes no incoming arrow.</summary>
    private NodeViewModel? FindNodeUnder(Vector2 position)
        => Flowchart.Nodes
            .Where(n => n.Display && n.Step is not null && n.GetBounds().Contains(position)
                        && (IsStart || n is not StartNodeViewModel)
                        && n != OppositeConnector.AttachedNode)
            .OrderBy(n => n.EnumerateParents(false).Count())
            .ThenBy(n => n.ZIndex)
            .LastOrDefault();

    private void NotifySourceNode(ConnectionAction action, NodeViewModel node)
    {
        var sourceNode = Arrow.SourceNodeConnector.ParentNode;
        sourceNode.InvokeConnectionChangedByUser(new ConnectionChangedEventArgs(action, node, this));
    }
}
