/*
 * Builds arrows for container nodes. Besides the base arrow to the next sibling, it keeps an arrow
 * from the container's internal header connector into its first child. Between Activate and
 * Deactivate it listens to the container's own ChildCollectionChanged. When a child with a step is
 * added or removed and updates are allowed, it rebuilds that header arrow. Whenever the header
 * arrow should not exist, it is found by connector instance and removed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using UI.Flowchart.Models.EventArgs;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.ArrowsGenerators
{
    internal sealed class ContainerNodeArrowsGenerator : NodeArrowsGenerator<ContainerNodeViewModel>
    {
        internal ContainerNodeArrowsGenerator(ContainerNodeViewModel node) : base(node) { }

        protected override void Activate()
        {
            base.Activate();
            
            _node.ChildCollectionChanged += HandleContainerChildCollectionChanged;
        }

        protected override void Deactivate()
        {
            base.Deactivate();

            _node.ChildCollectionChanged -= HandleContainerChildCollectionChanged;
        }

        protected override async Task GenerateOutputArrowsAsync()
        {
            // "FixedChildsContainer" never generates the "output" arrow
            if (ParentNode is not FixedChildsContainerNodeViewModel)
                await base.GenerateOutputArrowsAsync();
            // The header arrow is refreshed on every regeneration, even when the sibling arrow is
            // skipped.
            await UpdateInternalHeaderConnectorArrowAsync();
        }

        private async void HandleContainerChildCollectionChanged(object sender, ChildCollectionChangedEventArgs e)
        {
            await HandleChildsChangedAsync(e.AffectedChildNode);
        }

        private async Task HandleChildsChangedAsync(NodeViewModel addedOrRemovedChild)
        {
            if (addedOrRemovedChild.Step is null)
                return;

            if (IsArrowsUpdateAllowed())
                await UpdateInternalHeaderConnectorArrowAsync();
        }

        private async Task UpdateInternalHeaderConnectorArrowAsync()
        {
            // The header arrow exists only for a visible, non-root, non-fixed-childs container
            // that sits inside another container and has at least one child.
            if (_node.IsRoot ||
                _node.InternalHeaderConnector is null ||
                _node.ChildNodes is null ||
                _node.ChildNodes.Count == 0 ||
                _node.Display == false ||
                _node is FixedChildsContainerNodeViewModel ||
                _node.IsWithinContainer == false)
            {
                await RemoveInternalHeaderArrowAsync();
                return;
            }

            // The arrow ends at the node that the first child resolves to through GetTargetNode,
            // not necessarily at the child itself. A null result removes the arrow.
            var inputNode = _node.ChildNodes[0].GetTargetNode();
            
            if (inputNode is null)
            {
                await RemoveInternalHeaderArrowAsync();
                return;
            }
            
            await UpdateArrowForOutputConnectorAsync(_node.InternalHeaderConnector, inputNode);
        }

        private async Task RemoveInternalHeaderArrowAsync()
        {
            // This matches by connector instance, while UpdateArrowForOutputConnectorAsync matches
            // an existing arrow by connector type.
            var internalHeaderArrow = _generatedArrowsSource.FirstOrDefault(
                x => x.SourceNodeConnector == _node.InternalHeaderConnector);
            
            if (internalHeaderArrow is not null)
                await RemoveArrowAsync(internalHeaderArrow);
        }
    }
}
