/*
 * Wraps a node change. The constructor that is called sets NodeAction and only the matching
 * payload.
 */
using System.ComponentModel;
using UI.Flowchart.Enums;

namespace UI.Flowchart.Models;
internal sealed class NodeActionEventArgs
{
    /// <summary>
    /// This constructor leaves both payloads unset, so PropertyChangedName returns null.
    /// </summary>
    internal NodeActionEventArgs(NodeAction nodeAction)
    {
        NodeAction = nodeAction;
    }

    internal NodeActionEventArgs(PropertyChangedEventArgs propertyChangedEventArgs)
    {
        NodeAction = NodeAction.PropertyChanged;
        PropertyChangedEventArgs = propertyChangedEventArgs;
    }

    internal NodeActionEventArgs(BoundsChangedEventArgs boundsChangedEventArgs)
    {
        NodeAction = NodeAction.BoundsChanged;
        BoundsChangedEventArgs = boundsChangedEventArgs;
    }

    internal NodeAction NodeAction { get; }
    internal PropertyChangedEventArgs PropertyChangedEventArgs { get; }
    internal BoundsChangedEventArgs BoundsChangedEventArgs { get; }
    internal string PropertyChangedName => PropertyChangedEventArgs?.PropertyName;
}
