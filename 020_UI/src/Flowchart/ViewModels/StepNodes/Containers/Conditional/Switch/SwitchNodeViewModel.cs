using BR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.Switch;

/// <summary>A "switch" frame holding its cases and default case.</summary>
public sealed class SwitchNodeViewModel : FixedChildsContainerNodeViewModel
{
    public SwitchNodeViewModel(ContainerNodeViewModel parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
    }
}
