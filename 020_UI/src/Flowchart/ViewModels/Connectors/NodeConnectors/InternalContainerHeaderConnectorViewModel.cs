using System.Numerics;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors;

/// <summary>
/// The connector under a container's header; its arrow leads to the container's first child.
/// </summary>
public class InternalContainerHeaderConnectorViewModel : NodeConnectorViewModel
{
    public InternalContainerHeaderConnectorViewModel(NodeViewModel parentNode, FlowchartViewModel flowchart, NodeSide side)
        : base(parentNode, flowchart, side)
    {
    }

    private protected override Vector2 ComputeCenter()
    {
        var b = ParentNode.GetBounds();
        var headerHeight = (ParentNode as ContainerNodeViewModel)?.HeaderHeight ?? 0;
        return new Vector2(b.Left + (b.Width / 2), b.Top + headerHeight);
    }
}
