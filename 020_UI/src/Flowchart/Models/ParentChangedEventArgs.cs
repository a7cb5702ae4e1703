/*
 * Immutable pair holding a node's container before and after a parent change. Nothing here checks
 * either value for null.
 */
using UI.Flowchart.ViewModels;

namespace UI.Flowchart.Models;
internal sealed class ParentChangedEventArgs
{
    internal ParentChangedEventArgs(ViewModels.StepNodes.Containers.ContainerNodeViewModel oldParent, ViewModels.StepNodes.Containers.ContainerNodeViewModel newParent)
    {
        OldParent = oldParent;
        NewParent = newParent;
    }

    public ViewModels.StepNodes.Containers.ContainerNodeViewModel OldParent { get; }
    public ViewModels.StepNodes.Containers.ContainerNodeViewModel NewParent { get; }
}
