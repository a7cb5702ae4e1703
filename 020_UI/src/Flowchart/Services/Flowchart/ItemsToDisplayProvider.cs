/*
 * Supplies flowchart items to a consumer that shows only part of them. It can return every
 * displayable item, or only the items that intersect the current scroll viewport widened by a
 * margin. GetVisibleDataObjects first rebuilds the viewport rectangle in content units from the
 * flowchart's scroll, zoom and size values. It then walks the source items, yielding nodes with
 * their displayed connectors, and arrows with their connectors and path graph nodes. Activate
 * forwards later list additions and removals as DataObjectAdded and DataObjectRemoved events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.Flowchart;

public sealed class ItemsToDisplayProvider : IDataObjectsProvider
{
    /// <summary>
    /// In screen units; it is divided by the zoom like the offsets are.
    /// </summary>
    private const float ViewportMargins = 100;

    private readonly FlowchartViewModel _flowchart;
    private readonly ISourceList<FlowchartItemViewModel> _itemsSource;

    /// <summary>
    /// Rebuilt each time visible items are enumerated and read by every intersection check during
    /// that pass.
    /// </summary>
    private Models.RectangleBounds _viewportBounds;

    internal ItemsToDisplayProvider(
        FlowchartViewModel flowchart,
        ISourceList<FlowchartItemViewModel> itemsSource)
    {
        _flowchart = flowchart;
        _itemsSource = itemsSource;
    }

    private float ViewportWidth => _flowchart.ScrollViewportWidth;

    private float ViewportHeight => _flowchart.ScrollViewportHeight;

    private float HorizontalOffset => _flowchart.ScrollHorizontalOffset;

    private float VerticalOffset => _flowchart.ScrollVerticalOffset;

    private float ZoomLevel => _flowchart.ScrollZoomLevel;

    private float ContentXOffset => _flowchart.ScrollContentXOffset;

    private float ContentYOffset => _flowchart.ScrollContentYOffset;

    public event Action<object, bool>? DataObjectAdded;

    public event Action<object>? DataObjectRemoved;

    /// <summary>
    /// Ignores the viewport and filters only by Display.
    /// </summary>
    public IEnumerable<object> GetAllDataObjects() => _itemsSource.Items.Where(x => x.Display);

    public IEnumerable<object> GetVisibleDataObjects()
    {
        // Because this is an iterator, the bounds are rebuilt when enumeration starts, not when
        // the method is called.
        UpdateViewportBounds();

        foreach (FlowchartItemViewModel item in _itemsSource.Items)
        {
            foreach (var viewModel in GetItemAndChildsToDisplay(item))
            {
                yield return viewModel;
            }
        }
    }

    private void UpdateViewportBounds()
    {
        // While any node is dragged, the width and height double. For example, a width of 800 with
        // zoom 2 gives (800 + 100) / 2 = 450 normally, and (1600 + 100) / 2 = 850 while dragging.
        int dragNodeOffsetMultiplier = 1;

        if (_flowchart.IsAnyNodeDragging)
        {
            dragNodeOffsetMultiplier = 2;
        }

        // Offsets are converted to content units and clamped at 0. For example, a horizontal
        // offset of 50 at zoom 1 gives -50, which becomes 0.
        float x = (HorizontalOffset - ViewportMargins)/ZoomLevel;
        x = MathF.Max(x, 0);
        
        float y = (VerticalOffset - ViewportMargins)/ZoomLevel;
        y = MathF.Max(y, 0);
        
        float width = (ViewportWidth * dragNodeOffsetMultiplier + ViewportMargins)/ZoomLevel;
        float height = (ViewportHeight * dragNodeOffsetMultiplier + ViewportMargins)/ZoomLevel;

        _viewportBounds = new Models.RectangleBounds(x, y, width, height);
    }

    private IEnumerable<object> GetItemAndChildsToDisplay(FlowchartItemViewModel item)
    {
        if (item is NodeViewModel node)
        {
            return GetNodeAndChildsToDisplay(node);
        }

        if (item is ArrowViewModel arrow)
        {
            return GetArrowAndChildsToDisplay(arrow);
        }

        return Enumerable.Empty<object>();
    }

    private IEnumerable<object> GetNodeAndChildsToDisplay(NodeViewModel node)
    {
        if (node.Display)
        {
            // Connectors are yielded only when their node passes the display check.
            if (!DisplayNode(node))
            {
                yield break;
            }
            
            yield return node;

            foreach (NodeConnectorViewModel connector in node.NodeConnectors.Where(x => x.Display))
            {
                yield return connector;
            }
        }
    }

    private IEnumerable<object> GetArrowAndChildsToDisplay(ArrowViewModel arrow)
    {
        // The viewport test comes before any Display check, and path graph nodes are yielded
        // without one.
        if (!IsItemIntersectsWithViewportBounds(arrow))
        {
            yield break;
        }
        
        if (arrow.Display)
        {
            yield return arrow;
        }

        if (arrow.StartArrowConnector.Display)
        {
            yield return arrow.StartArrowConnector;
        }

        if (arrow.EndArrowConnector.Display)
        {
            yield return arrow.EndArrowConnector;
        }

        foreach (PathGraphNodeViewModel node in arrow.PathGraphNodes)
        {
            yield return node;
        }
    }

    internal void Activate(IObservable<IChangeSet<FlowchartItemViewModel>> itemsObservable, CompositeDisposable d)
    {
        // The initial contents are not reported as additions.
        itemsObservable
            .SkipInitial()
            .Subscribe(
                changes =>
                {
                    foreach (Change<FlowchartItemViewModel> change in changes)
                    {
                        FlowchartItemViewModel item = change.Item.Current;

                        switch (change.Reason)
                        {
                            case ListChangeReason.Add:
                                // Only displayed items raise an addition, while removals are
                                // raised for every item; other change reasons are ignored.
                                if (item.Display)
                                {
                                    DataObjectAdded?.Invoke(item, item.HighDisplayPriorityOnAddition);
                                }
                                break;
                            case ListChangeReason.Remove:
                                DataObjectRemoved?.Invoke(item);
                                break;
                        }
                    }
                }
            )
            .DisposeWith(d);
    }

    private bool DisplayNode(NodeViewModel node)
    {
        // A dragged node stays in the result even when it leaves the viewport.
        if (node.IsDragging)
        {
            return true;
        }

        return IsItemIntersectsWithViewportBounds(node);
    }

    private bool IsItemIntersectsWithViewportBounds(FlowchartItemViewModel item)
        => _viewportBounds.IntersectsWith(item.GetBounds(ContentXOffset / ZoomLevel, ContentYOffset / ZoomLevel));
}
