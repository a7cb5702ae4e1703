/*
 * Base arrow generator that keeps its generated arrows in a private observable collection, exposed
 * read-only through the interface. Interface activation proceeds only once the script is loaded
 * and the generator is not already active. Activation hooks parent-change and parent
 * child-collection events, and deactivation unhooks them and resets the disposables. The standard
 * arrow links a node to the next sibling in its parent container. Regeneration detaches every
 * owned arrow, lets the overridable GenerateOutputArrowsAsync reattach or create the wanted ones,
 * then removes arrows left with a detached end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using UI.Flowchart.Models;
using UI.Flowchart.Models.EventArgs;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.ArrowsGenerators
{
    internal abstract class NodeArrowsGenerator<TNodeViewModel> : INodeArrowsGenerator
        where TNodeViewModel : NodeViewModel
    {
        protected readonly TNodeViewModel _node;

        protected readonly ObservableCollection<ArrowViewModel> _generatedArrowsSource;
        protected readonly ReadOnlyObservableCollection<ArrowViewModel> _generatedOutputArrowsOutput;
        protected CompositeDisposable _disposables;

        /// <summary>
        /// Guards against subscribing twice when Activate is called again through the interface.
        /// </summary>
        private bool _isActivated = false;
        
        protected NodeArrowsGenerator(TNodeViewModel node)
        {
            _node = node;
            _generatedArrowsSource = [];
            _generatedOutputArrowsOutput = new ReadOnlyObservableCollection<ArrowViewModel>(_generatedArrowsSource);
            _disposables = [];
        }
        
        protected internal ContainerNodeViewModel? ParentNode => _node.ParentContainerNode;

        ReadOnlyCollection<ArrowViewModel> INodeArrowsGenerator.GeneratedOutputArrows => _generatedOutputArrowsOutput;

        void INodeArrowsGenerator.Activate()
        {
            // Before the script is loaded nothing is subscribed and the flag stays false, so a
            // later call can still activate.
            if (_isActivated || !_node.Flowchart.ScriptLoaded)
                return;

            _isActivated = true;
            Activate();
        }

        void INodeArrowsGenerator.Deactivate()
        {
            // This runs even when the generator is not active. Removing a .NET event handler that
            // was never added has no effect.
            Deactivate();
            _isActivated = false;
        }

        async Task INodeArrowsGenerator.CreateAndDragArrowAsync(NodeConnectorViewModel outputConnector)
        {
            await CreateAndDragArrowAsync(outputConnector);
        }

        public async Task RemoveArrowAsync(ArrowViewModel? arrow)
        {
            // Null and arrows not owned by this generator are ignored. Both ends are detached
            // before the arrow leaves the flowchart and the collection.
            if (arrow is not null && _generatedArrowsSource.Contains(arrow))
            {
                arrow.StartArrowConnector.Detach();
                arrow.EndArrowConnector.Detach();

                await arrow.RemoveFromFlowchartAsync();
                _generatedArrowsSource.Remove(arrow);
            }
        }

        public async Task UpdateArrowsAsync()
        {
            await GenerateOutputArrowsIfAllowedAsync();
        }

        protected virtual void Activate()
        {
            _node.ParentChanged += HandleParentChanged;
            // HandleParentChanged moves this subscription when the node gets a new parent.
            if (_node.ParentContainerNode is not null)
                _node.ParentContainerNode.ChildCollectionChanged += HandleParentContainerChildCollectionChanged;
        }
        
        protected virtual void Deactivate()
        {
            _node.ParentChanged -= HandleParentChanged;
            if (_node.ParentContainerNode is not null)
                _node.ParentContainerNode.ChildCollectionChanged -= HandleParentContainerChildCollectionChanged;

            // The disposed CompositeDisposable is replaced with a fresh one, so subscriptions added
            // on a later activation stay alive until the next deactivation.
            _disposables?.Dispose();
            _disposables = [];
        }

        protected virtual async Task CreateAndDragArrowAsync(NodeConnectorViewModel outputConnector)
        {
            // Arrows with a detached end are cleared first, so CreateArrowAsync cannot reuse a
            // half-attached arrow of the same connector type.
            await RemoveUnusedArrowsAsync();
            // The arrow has no end node, is marked as having its end dragged, and gets high
            // display priority on addition.
            await CreateArrowAsync(outputConnector, null, true, true);
        }

        protected virtual async Task GenerateOutputArrowsAsync()
        {
            // A node outside a container has no sibling, so only the sweep of detached arrows
            // runs.
            if (_node.IsWithinContainer == false)
            {
                await RemoveUnusedArrowsAsync();
                return;
            }
            
            var outputNode = _node;
            // The next sibling is chosen by index: with 4 children, index 2 links to ChildNodes[3]
            // and index 3 gets no arrow.
            var inputNode = _node.Index < ParentNode!.ChildNodes.Count - 1
                ? ParentNode!.ChildNodes[_node.Index + 1]
                : null!;

            // When there is no end node, nothing is updated here. The arrow left detached by
            // GenerateOutputArrowsIfAllowedAsync is then removed by its sweep.
            var endNode = inputNode?.GetTargetNode();
            
            if (endNode is not null)
                await UpdateArrowsForNodesAsync(outputNode, endNode);
        }

        protected async Task GenerateOutputArrowsIfAllowedAsync()
        {
            if (!IsArrowsUpdateAllowed())
                return;
			
            // Arrows that GenerateOutputArrowsAsync does not reattach stay detached and are
            // removed by the sweep that follows.
            DetachArrows(_generatedArrowsSource);
            await GenerateOutputArrowsAsync();
            await RemoveUnusedArrowsAsync();
        }
        
        protected bool IsArrowsUpdateAllowed()
        {
            // When this returns false, callers return silently, and this class keeps no record to
            // retry once dragging ends or suspension lifts.
            if (ParentNode == null
                || _node.Flowchart.IsAnyArrowConnectorDragging 
                || _node.Flowchart.SuspendArrowsGeneration)
                return false;
            
            return true;
        }
        
        protected async Task UpdateArrowForOutputConnectorAsync(NodeConnectorViewModel outputConnector, NodeViewModel inputNode)
        {
            // An existing arrow with the same connector type is reused. It is rebound to this
            // connector and these nodes only when either end differs.
            var arrow = _generatedArrowsSource.FirstOrDefault(
                a => a.SourceNodeConnector.GetType() == outputConnector.GetType());
            var outputNode = outputConnector.ParentNode!;
			
            if (arrow is null) // Arrow doesn't exist yet, create "new", generated arrow, add it to the source collection and the flowchart
            {
                arrow = new ArrowViewModel(outputConnector, inputNode, _node.Flowchart, false);
                _generatedArrowsSource.Add(arrow);
            }
            else if (arrow.StartArrowConnector.AttachedNode != outputNode ||
                     arrow.EndArrowConnector.AttachedNode != inputNode)
            {
                arrow.UpdateSourceNodeConnector(outputConnector);
                arrow.StartArrowConnector.Attach(outputNode);
                arrow.EndArrowConnector.Attach(inputNode);
            }

            await arrow.AddToFlowchartAsync();
        }

        protected async Task CreateArrowAsync(NodeConnectorViewModel sourceNodeConnector, NodeViewModel? endNode,
            bool isEndBeingDragged, bool highDisplayPriorityOnAddition = false)
        {
            // This uses the same type-based reuse. A reused arrow keeps its current end when
            // endNode is null.
            var arrow = _generatedArrowsSource.FirstOrDefault(x =>
                x.SourceNodeConnector.GetType() == sourceNodeConnector.GetType());

            if (arrow is null)
            {
                arrow = new ArrowViewModel(sourceNodeConnector, endNode, _node.Flowchart, isEndBeingDragged);
                _generatedArrowsSource.Add(arrow);
            }
            else
            {
                arrow.StartArrowConnector.Attach(sourceNodeConnector.ParentNode!);
                if (endNode is not null)
                    arrow.EndArrowConnector.Attach(endNode);
            }

            // The arrow and both of its connectors are set on every call, so a reused arrow loses
            // an earlier high priority when the call passes false.
            arrow.HighDisplayPriorityOnAddition = highDisplayPriorityOnAddition;
            arrow.StartArrowConnector.HighDisplayPriorityOnAddition = highDisplayPriorityOnAddition;
            arrow.EndArrowConnector.HighDisplayPriorityOnAddition = highDisplayPriorityOnAddition;

            await arrow.AddToFlowchartAsync();
        }
        
        private async Task UpdateArrowsForNodesAsync(NodeViewModel outputNode, NodeViewModel inputNode)
        {
            var outputConnector = outputNode.GetDefaultOutputConnector();
            if (outputConnector is null)
                return;
            await UpdateArrowForOutputConnectorAsync(outputConnector, inputNode);
        }

        private void DetachArrows(ObservableCollection<ArrowViewModel>? arrows)
        {
            if (arrows is null)
                return;
            
            foreach (var arrow in arrows)
            {
                arrow.StartArrowConnector.Detach();
                arrow.EndArrowConnector.Detach();
            }
        }

        private async Task RemoveUnusedArrowsAsync()
        {
            // ToList is needed because RemoveArrowAsync removes items from the collection being
            // scanned.
            var arrowsToRemove = _generatedArrowsSource
                .Where(x => !x.StartArrowConnector.IsAttached || !x.EndArrowConnector.IsAttached)
                .ToList();
            
            foreach (var arrow in arrowsToRemove)
                await RemoveArrowAsync(arrow);
        }

        /// <summary>
        /// The child-collection subscription moves with the node, so sibling changes in the new
        /// container trigger regeneration.
        /// </summary>
        private void HandleParentChanged(object? sender, ParentChangedEventArgs e)
        {
            if (e.OldParent is not null)
                e.OldParent.ChildCollectionChanged -= HandleParentContainerChildCollectionChanged;
            if (e.NewParent is not null)
                e.NewParent.ChildCollectionChanged += HandleParentContainerChildCollectionChanged;
        }

        private async void HandleParentContainerChildCollectionChanged(object? sender, ChildCollectionChangedEventArgs e)
        {
            await HandleParentChildsChangedAsync(e.AffectedChildNode);
        }
        
        private async Task HandleParentChildsChangedAsync(NodeViewModel addedOrRemovedChild)
        {
            // A change among siblings can alter which node follows this one, so each change with a
            // step rebuilds this node's arrows.
            if (addedOrRemovedChild.Step is null)
                return;

            await GenerateOutputArrowsIfAllowedAsync();
        }
    }
}
