/*
 * Immutable pair of a child node and whether it was added or removed. The internal constructor
 * sets both values, and only code in the same assembly can read them.
 */
using System;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Models.EventArgs;
internal sealed class ChildCollectionChangedEventArgs
{
    internal ChildCollectionChangedEventArgs(NodeViewModel affectedChildNode, Enums.ChildCollectionChangedAction childCollectionChangedAction)
    {
        AffectedChildNode = affectedChildNode;
        ChildCollectionChangedAction = childCollectionChangedAction;
    }

    internal NodeViewModel AffectedChildNode { get; }
    internal Enums.ChildCollectionChangedAction ChildCollectionChangedAction { get; }
}
