/*
 * Base for modifiers that turn user edits of arrows into script changes. Activate subscribes to
 * the node's ConnectionChangedByUser event and Deactivate unsubscribes; the CompositeDisposable
 * passed to Activate is not used. An event is handled only when the arrow starts at a connector
 * whose type is exactly TNodeConnectorViewModel. Each handled event is resolved into a start node
 * and, on attach, an end node, which are passed to the subclass's ModifyScriptToMatchArrow, where
 * a null end node means a detach. Arrow generation is suspended around each change.
 */
using System;
using System.Reactive.Disposables;
using UI.Flowchart.Enums;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.ScriptModifiers;

internal abstract class NodeConnectorScriptModifier<TNodeConnectorViewModel> : INodeConnectorScriptModifier 
    where TNodeConnectorViewModel : NodeConnectorViewModel
{
    protected readonly NodeViewModel _node;

    private protected NodeConnectorScriptModifier(NodeViewModel node)
    {
        _node = node;
    }

    private protected abstract void ModifyScriptToMatchArrow(NodeViewModel startNode, NodeViewModel? endNode);

    void INodeConnectorScriptModifier.Activate(CompositeDisposable d)
    {
        _node.ConnectionChangedByUser += HandleNodeConnectionChangedByUser;
    }

    void INodeConnectorScriptModifier.Deactivate()
    {
        _node.ConnectionChangedByUser -= HandleNodeConnectionChangedByUser;
    }

    private void HandleNodeConnectionChangedByUser(object? sender, ConnectionChangedEventArgs e)
    {
        // The exact type comparison means a connector of a derived type does not match, so each
        // modifier reacts only to its own connector type.
        if (e.Arrow.SourceNodeConnector.GetType() != typeof(TNodeConnectorViewModel))
        {
            return;
        }

        // Arrows are shuffling while script is modified, so hide arrows temporarily
        _node.Flowchart.SuspendArrowsGeneration = true;

        if (e.Action == ConnectionAction.Attached)
        {
            UpdateScriptOnAttach(e.ArrowConnector);
        }
        else if (e.Action == ConnectionAction.Detached)
        {
            UpdateScriptOnDetach(e.ArrowConnector, e.Node);
        }

        // Actions other than attach and detach still toggle the flag but leave the script
        // untouched.
        _node.Flowchart.SuspendArrowsGeneration = false;
    }

    private void UpdateScriptOnAttach(ArrowConnectorViewModel attachedArrowConnector)
    {
        ArrowViewModel arrow = attachedArrowConnector.Arrow;

        ArrowConnectorViewModel startArrowConnector = arrow.StartArrowConnector;
        ArrowConnectorViewModel endArrowConnector = arrow.EndArrowConnector;

        NodeViewModel? startNode = startArrowConnector.AttachedNode;
        NodeViewModel? endNode = endArrowConnector.AttachedNode;

        // Both ends must be attached to nodes, so an arrow with a loose end changes nothing.
        if (startNode == null || endNode == null)
        {
            return;
        }

        ModifyScriptToMatchArrow(startNode, endNode);
    }

    private void UpdateScriptOnDetach(ArrowConnectorViewModel detachedArrowConnector, NodeViewModel detachedNode)
    {
        // If the detached end is the arrow's start, the detached node is the start node; otherwise
        // the start node is the node still attached at the opposite, start end.
        NodeViewModel? startNode = detachedArrowConnector.IsStart
                                   ? detachedNode
                                   : detachedArrowConnector.OppositeConnector.AttachedNode;

        if (startNode == null)
        {
            return;
        }

        ModifyScriptToMatchArrow(startNode, null);
    }
}
