/*
 * Immutable record of a connection change: whether it was attached or detached, the node and the
 * arrow connector. Arrow is not stored; it is read from the connector on each access, so it shows
 * the connector's current arrow.
 */
using System;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;

namespace UI.Flowchart.Models;
internal sealed class ConnectionChangedEventArgs
{
    internal ConnectionChangedEventArgs(ConnectionAction action, ViewModels.StepNodes.NodeViewModel node, ArrowConnectorViewModel arrowConnector)
    {
        Action = action;
        Node = node;
        ArrowConnector = arrowConnector;
    }

    internal ConnectionAction Action { get; }
    internal ViewModels.StepNodes.NodeViewModel Node { get; }
    internal ArrowConnectorViewModel ArrowConnector { get; }
    internal ArrowViewModel Arrow => ArrowConnector.Arrow;
}
