using Avalonia;
using UI.Flowchart.ViewModels;

namespace Studio.Controls;

/// <summary>Whether a flowchart item's control shows a view model, or waits in the cache for one.</summary>
public enum VirtualizationState
{
    Virtualized,
    Realized
}

/// <summary>A control of the flowchart's canvas that the virtualizing container can reuse for another item.</summary>
public interface IFlowchartItem
{
    /// <summary>The item shown now; null while the control is virtualized.</summary>
    FlowchartItemViewModel? CurrentViewModel { get; }

    /// <summary>The item shown last, so that the same item finds its control again.</summary>
    FlowchartItemViewModel? PreviousViewModel { get; }

    void SetRealizedState(FlowchartItemViewModel newViewModel);

    void SetVirtualizedState();
}

/// <summary>Makes and caches the controls of the virtualizing container's items.</summary>
public interface IVisualFactory
{
    /// <summary>A control showing <paramref name="item"/>: a cached one when there is one.</summary>
    Visual Realize(object item);

    /// <summary>Puts the control back in the cache; false when it can't be reused.</summary>
    bool Virtualize(Visual visual);

    /// <summary>Takes the cached control of <paramref name="item"/> out of the cache, if there is one.</summary>
    Visual? RemoveCachedItem(object item);
}
