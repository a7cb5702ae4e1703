/*
 * Variant of the GoTo/Return modifier for arrows leaving a container's internal header connector.
 * It places both GoTo and Return steps at the first child slot of the start node's own step,
 * instead of after that step in its parent.
 */
using BR.Logic;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.ScriptModifiers;

internal class InternalContainerHeaderConnectorScriptModifier : GoToAndReturnBasedScriptModifier<InternalContainerHeaderConnectorViewModel>
{
    internal InternalContainerHeaderConnectorScriptModifier(ContainerNodeViewModel node) : base(node) { }

    internal override StepPosition? GetGoToStepPosition(NodeViewModel startNode)
    {
        // A start node without a step yields no slot, so the arrow leaves the script unchanged.
        if (startNode.Step is not AbstractStep goToParentStep)
        {
            return null;
        }

        return new StepPosition(goToParentStep, childIndex: 0);
    }

    internal override StepPosition? GetReturnStepPosition(NodeViewModel startNode)
    {
        return GetGoToStepPosition(startNode);
    }
}
