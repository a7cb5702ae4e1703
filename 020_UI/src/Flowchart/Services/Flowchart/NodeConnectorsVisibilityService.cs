/*
 * Keeps each node connector's IsVisible in step with its node's state and with the flowchart's
 * arrow-dragging flag. Two triggers feed one rule in UpdateConnectorsVisibility: a property change
 * on a single node re-evaluates that node only, while a change of IsAnyArrowConnectorDragging
 * re-evaluates every node. Activate hooks both triggers to the given disposable, so disposing it
 * stops all updates.
 */
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.Flowchart;

/// <summary>
/// Shows a node's connectors while the node is selected or an arrow end is dragged (so it can be
/// dropped on one), and hides them while the node itself is dragged.
/// </summary>
internal sealed class NodeConnectorsVisibilityService
{
    private readonly FlowchartViewModel _flowchart;

    internal NodeConnectorsVisibilityService(FlowchartViewModel flowchart)
    {
        _flowchart = flowchart;
    }

    internal void Activate(CompositeDisposable d)
    {
        _flowchart.ItemPropertyChanged += HandleItemPropertyChanged;
        Disposable.Create(() => _flowchart.ItemPropertyChanged -= HandleItemPropertyChanged).DisposeWith(d);

        // WhenAnyValue also emits the current value on subscription, so every node's connectors
        // get their initial visibility as soon as Activate runs.
        _flowchart.WhenAnyValue(x => x.IsAnyArrowConnectorDragging)
            .Subscribe(_ =>
            {
                // Iterates a snapshot of the node collection.
                foreach (var node in _flowchart.Nodes.ToList())
                    UpdateConnectorsVisibility(node);
            })
            .DisposeWith(d);
    }

    private void HandleItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is NodeViewModel node
            && e.PropertyName is nameof(NodeViewModel.IsSelected) or nameof(NodeViewModel.IsDragging) or nameof(NodeViewModel.IsAnyConnectorAttachingToStep))
        {
            UpdateConnectorsVisibility(node);
        }
    }

    private void UpdateConnectorsVisibility(NodeViewModel node)
    {
        // Dragging the node wins over everything else, so a selected node that is being dragged
        // still hides its connectors.
        bool isVisible = !node.IsDragging && (node.IsSelected || node.IsAnyConnectorAttachingToStep || _flowchart.IsAnyArrowConnectorDragging);
        foreach (var connector in node.NodeConnectors)
            connector.IsVisible = isVisible;
    }
}
