using System.Numerics;
using System.Reactive;
using ReactiveUI;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors;

/// <summary>
/// A handle on one side of a node from which the user draws an arrow. It follows the node's bounds.
/// </summary>
public class NodeConnectorViewModel : ConnectorViewModel
{
    private bool _isMouseDown;

    public NodeConnectorViewModel(NodeViewModel parentNode, FlowchartViewModel flowchart, NodeSide side)
        : base(flowchart)
    {
        ParentNode = parentNode;
        Side = side;
        BeginConnectionCreationCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (ParentNode.ArrowsGenerator is not null)
                await ParentNode.ArrowsGenerator.CreateAndDragArrowAsync(this);
        });

        UpdatePosition();
        parentNode.BoundsChanged += (_, _) => UpdatePosition();
    }

    public NodeViewModel ParentNode { get; }

    public NodeSide Side { get; }

    public override bool Display => ParentNode.Display;

    public bool IsMouseDown
    {
        get => _isMouseDown;
        set => this.RaiseAndSetIfChanged(ref _isMouseDown, value);
    }

    /// <summary>Creates an arrow from this connector whose end follows the pointer.</summary>
    public ReactiveCommand<Unit, Unit> BeginConnectionCreationCommand { get; }

    /// <summary>The middle of the node's side; the header's bottom for a container's header connector.</summary>
    private protected virtual Vector2 ComputeCenter()
    {
        var b = ParentNode.GetBounds();
        return Side switch
        {
            NodeSide.Left => new Vector2(b.Left, b.Top + (b.Height / 2)),
            NodeSide.Top => new Vector2(b.Left + (b.Width / 2), b.Top),
            NodeSide.Right => new Vector2(b.Right, b.Top + (b.Height / 2)),
            _ => new Vector2(b.Left + (b.Width / 2), b.Bottom),
        };
    }

    private void UpdatePosition() => CenterPosOnCanvas = ComputeCenter();
}
