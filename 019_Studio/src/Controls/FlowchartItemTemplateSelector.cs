/*
 * Creates and recycles the controls that display flowchart item view models. Build picks a data
 * template from the item's runtime type. Through IVisualFactory, Virtualize parks controls in a
 * pool keyed by view-model type and puts them in virtualized state. Realize takes a pooled
 * control, preferring the one last bound to the same view-model instance, or builds a new one, and
 * then binds it. RemoveCachedItem pulls out only the pooled control last bound to a given
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.IfElse;
using UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.Switch;

namespace Studio.Controls;

internal sealed class FlowchartItemTemplateSelector : IDataTemplate, IVisualFactory
{
    /// <summary>
    /// Pool keyed by the exact runtime view-model type. Lists stay in the map after being drained,
    /// so an entry may be empty.
    /// </summary>
    private readonly Dictionary<Type, List<Visual>> _cachedVMTypeToVisualMap;

    public FlowchartItemTemplateSelector()
    {
        _cachedVMTypeToVisualMap = new Dictionary<Type, List<Visual>>();
    }

    public IDataTemplate SingleNodeTemplate { get; set; }
    public IDataTemplate ContainerNodeTemplate { get; set; }
    public IDataTemplate ArrowTemplate { get; set; }
    public IDataTemplate ArrowConnectorTemplate { get; set; }
    public IDataTemplate NodeConnectorTemplate { get; set; }
    public IDataTemplate PathGraphNodeTemplate { get; set; }
    public IDataTemplate StartNodeTemplate { get; set; }
    public IDataTemplate EndNodeTemplate { get; set; }
    public IDataTemplate CommentNodeTemplate { get; set; }

    /// <summary>
    /// The first matching check wins, so a type deriving from one tested later must be tested above
    /// it. Templates are built with null data because SetRealizedState binds the view model
    /// afterwards. A null template yields null despite the null-forgiving operator, and any
    /// unmatched type throws NotSupportedException.
    /// </summary>
    public Control Build(object? item)
    {
        if (item is StartNodeViewModel)
        {
            return StartNodeTemplate?.Build(null)!;
        }

        if (item is EndNodeViewModel)
        {
            return EndNodeTemplate?.Build(null)!;
        }

        if (item is CommentNodeViewModel)
        {
            return CommentNodeTemplate?.Build(null)!;
        }

        if (item is SingleNodeViewModel)
        {
            return SingleNodeTemplate?.Build(null)!;
        }

        if (item is IfNodeViewModel)
        {
            return ContainerNodeTemplate?.Build(null)!;
        }

        if (item is SwitchNodeViewModel)
        {
            return ContainerNodeTemplate?.Build(null)!;
        }

        if (item is ContainerNodeViewModel)
        {
            return ContainerNodeTemplate?.Build(null)!;
        }

        if (item is ArrowViewModel)
        {
            return ArrowTemplate?.Build(null)!;
        }

        if (item is ArrowConnectorViewModel)
        {
            return ArrowConnectorTemplate?.Build(null)!;
        }

        if (item is NodeConnectorViewModel)
        {
            return NodeConnectorTemplate?.Build(null)!;
        }

        if (item is PathGraphNodeViewModel)
        {
            return PathGraphNodeTemplate?.Build(null)!;
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Accepts every FlowchartItemViewModel, including types Build does not handle, which then
    /// throw.
    /// </summary>
    public bool Match(object? data) => data is FlowchartItemViewModel;

    public Visual Realize(object item)
    {
        FlowchartItemViewModel flowchartItemVM = (FlowchartItemViewModel)item;

        IFlowchartItem flowchartItem;

        if (_cachedVMTypeToVisualMap.TryGetValue(flowchartItemVM.GetType(), out List<Visual>? cachedVisuals) &&
            cachedVisuals.Any()
           )
        {
            // Reusing the control last bound to this same instance is preferred; otherwise the
            // first pooled control of the type is taken.
            flowchartItem = cachedVisuals.OfType<IFlowchartItem>().FirstOrDefault(x => ReferenceEquals(x.PreviousViewModel, flowchartItemVM)) ?? (IFlowchartItem)cachedVisuals[0];

            // Taken out of the pool so the same control cannot be handed out twice.
            cachedVisuals.Remove((Visual)flowchartItem);
        }
        else
        {
            flowchartItem = (IFlowchartItem)Build(flowchartItemVM);
        }

        // Both reused and newly built controls are bound here.
        flowchartItem.SetRealizedState(flowchartItemVM);

        return (Visual)flowchartItem;
    }

    public bool Virtualize(Visual visual)
    {
        IFlowchartItem flowchartItem = (IFlowchartItem)visual;

        FlowchartItemViewModel? flowchartItemVM = flowchartItem.CurrentViewModel;

        // A control with no current view model is not pooled, and false is returned.
        if (flowchartItemVM == null)
        {
            return false;
        }

        Type flowchartItemVMType = flowchartItemVM.GetType();

        // The per-type list is created on the first control of that type to be parked.
        if (!_cachedVMTypeToVisualMap.TryGetValue(flowchartItemVMType, out List<Visual>? cachedVisuals))
        {
            cachedVisuals = new List<Visual>();

            _cachedVMTypeToVisualMap.Add(flowchartItemVMType, cachedVisuals);
        }

        cachedVisuals.Add(visual);

        // The control is parked before its state is switched; returning true reports that it was
        // kept.
        flowchartItem.SetVirtualizedState();

        return true;
    }

    /// <summary>
    /// Returns null when the type has no pool or no pooled control was last bound to this instance.
    /// It never falls back to another control of the same type.
    /// </summary>
    public Visual? RemoveCachedItem(object item)
    {
        FlowchartItemViewModel flowchartItemVM = (FlowchartItemViewModel)item;

        if (!_cachedVMTypeToVisualMap.TryGetValue(flowchartItemVM.GetType(), out List<Visual>? cachedVisuals))
        {
            return null;
        }

        IFlowchartItem? first = cachedVisuals.OfType<IFlowchartItem>().FirstOrDefault(fi => ReferenceEquals(fi.PreviousViewModel, flowchartItemVM));

        if (first == null)
        {
            return null;
        }

        Visual visual = (Visual)first;

        cachedVisuals.Remove(visual);

        return visual;
    }
}
