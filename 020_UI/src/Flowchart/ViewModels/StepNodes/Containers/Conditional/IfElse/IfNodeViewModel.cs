using BR.Logic;

namespace UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.IfElse;

/// <summary>An "if" frame holding its true, else-if and else branches.</summary>
public sealed class IfNodeViewModel : FixedChildsContainerNodeViewModel
{
    public IfNodeViewModel(ContainerNodeViewModel parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
    }
}
