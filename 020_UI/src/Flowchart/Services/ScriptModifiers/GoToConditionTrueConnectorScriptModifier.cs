/*
 * Maps the arrow of a conditional GoTo node's true connector onto the "GUID" property of the
 * node's step, instead of inserting or removing steps. Attaching an arrow sets the property to the
 * end node's step id, and detaching clears it to null. Nothing changes when the node's step is not
 * an ExecutableStep or has no such property, and no complex manipulation event is built here.
 */
using BR.Core;
using BR.Logic;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;
using System.Linq;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.ScriptModifiers;

internal class GoToConditionTrueConnectorScriptModifier : NodeConnectorScriptModifier<GoToConditionTrueConnectorViewModel>
{
    internal GoToConditionTrueConnectorScriptModifier(ConditionalGoToNodeViewModel node) : base(node) { }

    private protected override void ModifyScriptToMatchArrow(NodeViewModel startNode, NodeViewModel? endNode)
    {
        ExecutableStep? goToStep = ((_node as ConditionalGoToNodeViewModel)?.Step as ExecutableStep);
        Property? targetScriptPropertyText = goToStep?.Properties.FirstOrDefault(p => p.Name == "GUID");

        if (goToStep == null || targetScriptPropertyText == null)
        {
            return;
        }

        if (endNode == null) // Delete GoTo
        {
            goToStep.SetPropertyValue(targetScriptPropertyText, null);
        }
        else // Set GoTo
        {
            // An end node without a step also leaves the property null, the same as a detach.
            goToStep.SetPropertyValue(targetScriptPropertyText, endNode.Step?.Id);
        }
    }
}
