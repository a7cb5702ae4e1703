/*
 * Keeps an arrow from a conditional go-to node to the node whose step id matches its step's
 * GoToTargetId, alongside the base next-sibling arrow. Activation subscribes to flowchart item
 * additions and removals and to GoToTargetId changes, and each of these ends in a rebuild of that
 * arrow. The subscriptions are held in the shared disposables, which the base Deactivate disposes.
 * The arrow starts at the right-middle connector and is found again among the node's output
 * connections by its GoToConditionTrueConnectorViewModel source type.
 */
using System;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.Services.ArrowsGenerators
{
    internal sealed class ConditionalGoToNodeArrowsGenerator : NodeArrowsGenerator<ConditionalGoToNodeViewModel>
    {
        internal ConditionalGoToNodeArrowsGenerator(ConditionalGoToNodeViewModel node) : base(node) { }

        protected override void Activate()
        {
            base.Activate();

            _disposables ??= new CompositeDisposable();

            // Subscribe to potential changes that may require arrows generation
            _node.Flowchart.Items
                .ToObservableChangeSet()
                .OnItemAdded(async x =>
                {
                    // Only an added node that is the go-to target triggers a full,
                    // permission-checked regeneration of all this node's arrows.
                    if (x is NodeViewModel { Step: not null } flowchartNode && flowchartNode.Step.Id == _node.Step?.GoToTargetId)
                        await GenerateOutputArrowsIfAllowedAsync();
                })
                .Subscribe()
                .DisposeWith(_disposables);

            // WhenAnyValue emits the current value on subscription, so the go-to arrow is built
            // once at activation and again on each target change, without the
            // IsArrowsUpdateAllowed check.
            _node.Step?
                .WhenAnyValue(x => x.GoToTargetId).Select(_ => this)
                .Subscribe(async x => await x.GenerateGoToConditionTrueArrowAsync())
                .DisposeWith(_disposables);

            _node.Flowchart.Items
                .ToObservableChangeSet()
                .OnItemAdded(HandleFlowchartItemAddedOrRemoved)
                .OnItemRemoved(HandleFlowchartItemAddedOrRemoved)
                .Subscribe()
                .DisposeWith(_disposables);
        }

        protected override async Task GenerateOutputArrowsAsync()
        {
            await base.GenerateOutputArrowsAsync();
            await GenerateGoToConditionTrueArrowAsync();
        }

        private async void HandleFlowchartItemAddedOrRemoved(FlowchartItemViewModel flowchartItem)
        {
            if (flowchartItem is not NodeViewModel flowchartNode || flowchartNode.Step is null || _node.Step is null)
                return;
            // For example, with GoToTargetId 7, adding or removing the node whose step id is 5
            // does nothing.
            if (flowchartNode.Step.Id != _node.Step.GoToTargetId)
                return;

            await GenerateGoToConditionTrueArrowAsync();
        }

        private async Task GenerateGoToConditionTrueArrowAsync()
        {
            var conditionalNode = _node;
            // Start nodes are skipped even when their step id matches the target.
            var childNode = _node.Flowchart.Nodes
                .FirstOrDefault(x => x is not StartNodeViewModel &&
                                     x.Step?.Id == _node.Step?.GoToTargetId);
            var goToArrowConnector = _node.RightMiddleNodeConnector;
            var goToArrow = conditionalNode.OutputConnections
                .Select(x => x.Arrow)
                .FirstOrDefault(x => x.SourceNodeConnector.GetType() == typeof(GoToConditionTrueConnectorViewModel));

            // A missing target, including one just removed from the flowchart, removes the arrow.
            // RemoveArrowAsync ignores a null arrow and any arrow this generator did not create.
            if (childNode is null || goToArrowConnector is null)
            {
                await RemoveArrowAsync(goToArrow);
                return;
            }

            if (goToArrow is not null)
            {
                goToArrow.StartArrowConnector.Attach(conditionalNode);
                goToArrow.EndArrowConnector.Attach(childNode);

                return;
            }

            // A new arrow gets a fixed end node, since isEndBeingDragged is false.
            await CreateArrowAsync(goToArrowConnector, childNode, false);
        }
    }
}
