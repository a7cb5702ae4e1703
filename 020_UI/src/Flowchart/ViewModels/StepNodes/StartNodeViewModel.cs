using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// The "beginning of script" node, first in the root container. It has no step, so it cannot be
/// dragged, keeps no position, is never a go-to target and edits nothing when an arrow is drawn
/// from it.
/// </summary>
public class StartNodeViewModel : SingleNodeViewModel
{
    public StartNodeViewModel(ContainerNodeViewModel parentContainerNode, FlowchartViewModel flowchart)
        : base(parentContainerNode, null!, flowchart)
    {
    }
}
