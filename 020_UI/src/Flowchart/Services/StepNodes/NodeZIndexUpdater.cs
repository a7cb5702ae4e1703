/*
 * Keeps a node's z-order in step with its drag, selection and global-index state. Activate
 * subscribes to the node's property changes and sets the starting z-order. A node that is being
 * dragged, is selected, or has a selected parent is lifted above every item together with its
 * nested children. Otherwise it falls back to its step's global index. Deactivate detaches the
 * handler.
 */
using System.ComponentModel;
using System.Linq;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.StepNodes;

internal sealed class NodeZIndexUpdater(NodeViewModel node)
{
    private readonly NodeViewModel _node = node;

    internal void Activate()
    {
        _node.PropertyChanged += HandleNodePropertyChanged;
        // The first z-order follows the step's global index too, so a nested node starts above its frame.
        SetZIndexAsGlobalIndex(_node);
    }
    internal void Deactivate()
    {
        _node.PropertyChanged -= HandleNodePropertyChanged;
    }

    private void HandleNodePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(NodeViewModel.IsDragging) || e.PropertyName == nameof(NodeViewModel.IsSelected))
        {
            // On drop or deselection, the node and all nested children are reset. A node under a
            // selected parent stays lifted.
            if (_node.IsDragging == true || _node.IsSelected || _node.EnumerateParents(false).Any(n => n.IsSelected))
            {
                SetTopMostZIndex(_node);
            }
            else
            {
                SetZIndexAsGlobalIndexRecursive(_node);
            }
        }
        if (e.PropertyName == nameof(NodeViewModel.GlobalIndex))
        {
            // A global-index change resets only this node, not its children.
            if (_node.EnumerateParents(false).Any(n => n.IsSelected))
            {
                SetTopMostZIndex(_node);
            }
            else
            {
                SetZIndexAsGlobalIndex(_node);
            }
        }
    }

    private void SetTopMostZIndex(NodeViewModel node)
    {
        // The maximum is read once, before any child is changed, so the container and its children
        // are all placed above the old maximum.
        var topMostZIndex = node.Flowchart.Items.Max(x => x.ZIndex) + 1;

        if (node is ContainerNodeViewModel container)
        {
            foreach (var item in container.ChildNodes)
            {
                SetZIndexRelativeToParentRecursive(item, topMostZIndex);
            }
        }
        node.ZIndex = topMostZIndex;
    }

    private void SetZIndexRelativeToParentRecursive(NodeViewModel node, int parentZIndex)
    {
        var zIndexInParent = GetZIndexRelativeToParent(node, parentZIndex);
        if (node is ContainerNodeViewModel container)
        {
            foreach (var item in container.ChildNodes)
            {
                SetZIndexRelativeToParentRecursive(item, zIndexInParent);
            }
        }
        node.ZIndex = zIndexInParent;
    }

    private int GetZIndexRelativeToParent(NodeViewModel node, int parentZIndex)
    {
        // Example: with a parent at 51, the child at Index 0 gets 52 and the child at Index 2 gets
        // 54.
        return parentZIndex + node.Index + 1;
    }

    private void SetZIndexAsGlobalIndexRecursive(NodeViewModel node)
    {
        SetZIndexAsGlobalIndex(node);
        if (node is ContainerNodeViewModel container)
        {
            foreach (var item in container.ChildNodes)
            {
                SetZIndexAsGlobalIndexRecursive(item);
            }
        }
    }
    private void SetZIndexAsGlobalIndex(NodeViewModel node)
    {
        // A node without a step keeps its current z-order.
        if (node.Step is null)
        {
            return;
        }
        node.ZIndex = node.Step.GlobalIndex;
    }
}
