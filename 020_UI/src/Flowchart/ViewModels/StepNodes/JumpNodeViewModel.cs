using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using UI.Flowchart.Services.ArrowsGenerators;
using UI.Flowchart.Services.ScriptModifiers;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A go-to or "return from container" step. It is not shown as a box: the arrow into its place
/// leads to where it jumps, the go-to's target or the step after its container.
/// </summary>
public sealed class JumpNodeViewModel : SingleNodeViewModel
{
    public JumpNodeViewModel(ContainerNodeViewModel parentContainerNode, ExecutableStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
    }

    internal static bool IsJumpStep(AbstractStep step)
        => step is ExecutableStep { ActivityType: var type } && (type == typeof(GoToStep) || type == typeof(ReturnFromContainer));

    public override bool Display => false;

    internal override bool SavesPositionToStep => false;

    public override NodeViewModel? GetTargetNode()
    {
        var step = (ExecutableStep)Step;
        if (step.ActivityType == typeof(GoToStep))
        {
            return Flowchart.Nodes.FirstOrDefault(n => n is not StartNodeViewModel && n != this && n.Step?.Id == step.GoToTargetId)?.GetTargetNode();
        }

        // A return leaves the nearest container that is not a branch, and goes on after it.
        for (var container = ParentContainerNode; container?.ParentContainerNode is { } parent; container = parent)
        {
            if (parent is FixedChildsContainerNodeViewModel)
                continue;

            int index = container.Index;
            if (index + 1 < parent.ChildNodes.Count)
                return parent.ChildNodes[index + 1].GetTargetNode();
        }

        return Flowchart.Nodes.OfType<EndNodeViewModel>().FirstOrDefault();
    }

    private protected override INodeArrowsGenerator? InitArrowsGenerator() => null;

    private protected override void InitConnectors()
    {
    }

    private protected override void CreateScriptModifiers(List<INodeConnectorScriptModifier> scriptModifiers)
    {
    }
}
