using BR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes.Containers;

/// <summary>
/// A container whose children are its fixed branches (an if's true/else-if/else, a switch's
/// cases). The branches have no arrow between them, nor one from its header.
/// </summary>
public class FixedChildsContainerNodeViewModel : ContainerNodeViewModel
{
    public FixedChildsContainerNodeViewModel(ContainerNodeViewModel parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
    }
}
