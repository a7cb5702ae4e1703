using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;

/// <summary>
/// The right connector of a conditional go-to: its arrow is the jump taken when the condition holds.
/// </summary>
public class GoToConditionTrueConnectorViewModel : NodeConnectorViewModel
{
    public GoToConditionTrueConnectorViewModel(NodeViewModel parentNode, FlowchartViewModel flowchart, NodeSide side)
        : base(parentNode, flowchart, side)
    {
    }
}
