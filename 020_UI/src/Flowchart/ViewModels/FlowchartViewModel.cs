/*
 * Holds the flowchart canvas state: a DynamicData source list of item view models, mirrored on the
 * main thread into the read-only Items collection, plus services for drag and drop, connector
 * visibility and the items to display. Activation activates items, wires the services and the
 * drag-state properties, and forwards item events; the activation disposables undo this on
 * deactivation. Adds and removes pass through a one-slot semaphore and then raise ItemAdded or
 * ItemRemoved, which this class also uses to attach and detach its own item handlers. Commands
 * deselect items, delete selected steps and arrows, and realign nodes while recording their old
 * and new positions.
 */
#pragma warning disable RCS1213 // Remove unused member declaration

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BR.Logic;
using DynamicData;
using DynamicData.Binding;
using Evvivio.Common.Extensions;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;
using UI.Flowchart.Enums;
using UI.Flowchart.Interfaces;
using UI.Flowchart.Models;
using UI.Flowchart.Services.Flowchart;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Interfaces;

namespace UI.Flowchart.ViewModels;

public sealed partial class FlowchartViewModel : ReactiveObject, IActivatableViewModel
{
    /// <summary>
    /// The single mutable item list; every add, remove and selection pass in this class edits it
    /// through Edit.
    /// </summary>
    private readonly ISourceList<FlowchartItemViewModel> _itemsSource;
    /// <summary>
    /// Shared connection handed to the activation subscriptions and to the services; each
    /// subscriber receives the current items first and then later changes.
    /// </summary>
    private readonly IObservable<IChangeSet<FlowchartItemViewModel>> _itemsObservable;
    /// <summary>
    /// Filled by Bind in the constructor on the main-thread scheduler, so it can briefly lag
    /// _itemsSource.Items after an edit made on another thread.
    /// </summary>
    private readonly ReadOnlyObservableCollection<FlowchartItemViewModel> _itemsOutput;
    private readonly DragAndDropService _dragAndDropService;
    private readonly NodeConnectorsVisibilityService _nodeConnectorsVisibilityService;
    private readonly ItemsToDisplayProvider _itemsToDisplayProvider;
    /// <summary>
    /// Initial count of 1, so only one add or remove edit runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _addOrRemoveItemOnFlowchartSemaphore;
    private readonly IUiSettings _uiSettings;
    /// <summary>
    /// These stay null until SetItemsBindings runs on activation, so the IsAny properties read
    /// false before that.
    /// </summary>
    private ObservableAsPropertyHelper<bool>? _isAnyArrowConnectorDragging;
    private ObservableAsPropertyHelper<bool>? _isAnyNodeDragging;
    private ObservableAsPropertyHelper<bool>? _isAnyNodeDraggingOverContainer;

    public FlowchartViewModel()
    {
        _itemsSource = new SourceList<FlowchartItemViewModel>();
        _itemsObservable = _itemsSource.Connect();
        // This binding is not added to the activation disposables, so Items keeps tracking the
        // source list while the view model is deactivated.
        _itemsObservable.ObserveOn(RxApp.MainThreadScheduler).Bind(out _itemsOutput).Subscribe();

        _dragAndDropService = new DragAndDropService(this);
        _nodeConnectorsVisibilityService = new NodeConnectorsVisibilityService(this);
        _itemsToDisplayProvider = new ItemsToDisplayProvider(this, _itemsSource);
        _addOrRemoveItemOnFlowchartSemaphore = new SemaphoreSlim(1);
        _uiSettings = Locator.Current.GetRequiredService<IUiSettings>();

        Activator = new ViewModelActivator();

        SuspendArrowsGeneration = false;

        DeselectAllCommand = ReactiveCommand.Create(CommandToDeselectAll);
        // Built from a task, so the command counts as executing until every arrow removal has been
        // awaited.
        DeleteSelectedStepsAndArrowsCommand = ReactiveCommand.CreateFromTask(CommandToDeleteSelectedStepsAndArrowsAsync);
        AlignStepsCommand = ReactiveCommand.Create(CommandToAlignSteps);

        this.WhenActivated(d =>
        {
            // Because invokeOnUnsubscribe is true, disposing this subscription on deactivation
            // also deactivates every item still in the list.
            _itemsObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .OnItemAdded(item =>
                {
                    item.Activator.Activate();
                })
                .OnItemRemoved(
                    item =>
                    {
                        item.Activator.Deactivate();
                    },
                    invokeOnUnsubscribe: true)
                .Subscribe()
                .DisposeWith(d);

            SetServicesBindings(d);
            SetItemsBindings(d);
            // RootNode is dereferenced here, so it must be assigned before the view model is
            // activated.
            RootNode.BoundsChanged += HandleRootNodeBoundsChanged;
            Width = RootNode.Width;
            Height = RootNode.Height;

            // Subscribes to the items already present, then relies on ItemAdded and ItemRemoved
            // for later ones.
            SubscribeOnItemEvents();

            // Free bound resources when this view model is deactivated.
            Disposable
                .Create(() =>
                    {
                        RootNode.BoundsChanged -= HandleRootNodeBoundsChanged;
                        UnsubscribeFromItemEvents();
                    })
                .DisposeWith(d);
        });
    }

    public IUiSettings UISettings => _uiSettings;

    public FlowchartSettings Settings => _uiSettings.FlowchartSettings;

    public ItemsToDisplayProvider ItemsToDisplayProvider => _itemsToDisplayProvider;

    public event EventHandler? NodePositionChangedOnDrag;

    internal event Action<FlowchartItemViewModel>? ItemAdded;

    internal event Action<FlowchartItemViewModel>? ItemRemoved;

    internal event EventHandler<PropertyChangedEventArgs>? ItemPropertyChanged;


    public ViewModelActivator Activator { get; }

    [Reactive] public partial Script? Script { get; set; }

    public ReadOnlyObservableCollection<FlowchartItemViewModel> Items => _itemsOutput;

    /// <summary>
    /// Gates whether the delete command removes steps from the script; arrows are deleted either
    /// way.
    /// </summary>
    public bool IsVisible { get; set; }

    public bool ScriptLoaded { get; set; }

    // Features ----------------------------------

    [Reactive] public partial bool IsDragOver { get; set; }

    // Canvas properties ------------------

    [Reactive] public partial float Width { get; private set; }

    [Reactive] public partial float Height { get; private set; }

    /// <summary>
    /// These offsets are never positive; UpdateCanvasMargins sets them.
    /// </summary>
    [Reactive] public partial float NodesCanvasLeftOffset { get; private set; }

    [Reactive] public partial float NodesCanvasTopOffset { get; private set; }

    public float ScrollHorizontalOffset { get; set; }

    public float ScrollVerticalOffset { get; set; }

    public float ScrollViewportWidth { get; set; }

    public float ScrollViewportHeight { get; set; }

    public float ScrollZoomLevel { get; set; }

    public float ScrollContentXOffset { get; set; }

    public float ScrollContentYOffset { get; set; }

    // Commands -------------------

    public ReactiveCommand<Unit, Unit> DeselectAllCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> DeleteSelectedStepsAndArrowsCommand { get; private set; }

    public ReactiveCommand<Unit, Unit> AlignStepsCommand { get; private set; }

    internal IEnumerable<NodeViewModel> Nodes => Items.OfType<NodeViewModel>();

    internal IEnumerable<NodeViewModel> SelectedNodes => Nodes.Where(n => n.IsSelected);

    [Reactive] internal partial ContainerNodeViewModel RootNode { get; set; }

    internal bool IsAnyArrowConnectorDragging => _isAnyArrowConnectorDragging?.Value ?? false;

    internal bool IsAnyNodeDragging => _isAnyNodeDragging?.Value ?? false;

    internal bool IsAnyNodeDraggingOverContainer => _isAnyNodeDraggingOverContainer?.Value ?? false;

    internal bool SuspendArrowsGeneration { get; set; }

    /// <summary>
    /// Items are matched by reference; every other item, including the already deselected ones,
    /// gets Deselect.
    /// </summary>
    public void DeselectAllExceptOneItem(FlowchartItemViewModel exceptedItem)
    {
        _itemsSource.Edit(edit =>
        {
            foreach (FlowchartItemViewModel item in edit)
            {
                if (item != exceptedItem)
                    item.Deselect();
            }
        });
    }

    /// <summary>
    /// Every step provider holding the same step is selected, not just the first; providers that
    /// are not FlowchartItemViewModel are skipped by the cast.
    /// </summary>
    public void SelectStep(AbstractStep stepToSelect)
    {
        foreach (IStepProvider stepProvider in Items.OfType<IStepProvider>())
        {
            if (stepProvider.Step == stepToSelect)
                (stepProvider as FlowchartItemViewModel)?.Select();
        }
    }

    public void DeselectStep(AbstractStep stepToDeselect)
    {
        foreach (IStepProvider stepProvider in Items.OfType<IStepProvider>())
        {
            if (stepProvider.Step == stepToDeselect)
                (stepProvider as FlowchartItemViewModel)?.Deselect();
        }
    }

    public NodeViewModel? FindStepNode(AbstractStep step)
    {
        // The null check means passing a null step returns null instead of matching a node without
        // a step.
        return Nodes.FirstOrDefault(x => x.Step != null && x.Step == step);
    }

    // Canvas margins for container content to calculate always positive steps position ----------

    public void UpdateCanvasMargins()
    {
        // Only displayed nodes count. The early return avoids Min on an empty sequence, which
        // would throw.
        var nodes = _itemsSource.Items.OfType<NodeViewModel>();

        if (!nodes.Any(n => n.Display))
            return;

        // Leaves a 25-unit margin. For example, a leftmost node at X 10 gives min(-15, 0) = -15,
        // while a leftmost node at X 100 gives min(75, 0) = 0.
        NodesCanvasLeftOffset = Math.Min(nodes.Where(n => n.Display).Min(n => n.X) - 25, 0);
        NodesCanvasTopOffset = Math.Min(nodes.Where(n => n.Display).Min(n => n.Y) - 25, 0);
    }

    internal async Task AddItemToFlowchartAsync(FlowchartItemViewModel item)
    {
        await _addOrRemoveItemOnFlowchartSemaphore.WaitAsync();

        _itemsSource.Edit(edit =>
        {
            // A duplicate add leaves the list unchanged, but ItemAdded is still raised below.
            if (!edit.Contains(item))
                edit.Add(item);
        });

        _addOrRemoveItemOnFlowchartSemaphore.Release();

        // Raised after the semaphore is released, so handlers may call add or remove again without
        // waiting on it.
        ItemAdded?.Invoke(item);
    }

    internal async Task RemoveItemFromFlowchartAsync(FlowchartItemViewModel item)
    {
        await _addOrRemoveItemOnFlowchartSemaphore.WaitAsync();

        _itemsSource.Edit(edit =>
        {
            if (edit.Contains(item))
                edit.Remove(item);
        });

        _addOrRemoveItemOnFlowchartSemaphore.Release();

        // Raised even when the item was not in the list.
        ItemRemoved?.Invoke(item);
    }

    /// <summary>
    /// Applies the pointer delta to selected nodes not being dragged themselves. For example,
    /// moving from (10, 20) to (15, 18) adds (5, -2) to each such node.
    /// </summary>
    internal void ShiftSelectedNodes(float previousX, float previousY, float currentX, float currentY)
    {
        float diffX = currentX - previousX;
        float diffY = currentY - previousY;

        foreach (NodeViewModel node in SelectedNodes.Where(n => !n.IsDragging))
            node.AddToPosition(diffX, diffY);
    }

    internal void DropSelectedNodes(Vector2 posOnCanvas)
    {
        _dragAndDropService.Drop(posOnCanvas);
    }

    private void SetServicesBindings(CompositeDisposable d)
    {
        // The services get the same disposables, so their subscriptions end when this view model
        // deactivates.
        _dragAndDropService.Activate(_itemsObservable, d);
        _nodeConnectorsVisibilityService.Activate(d);
        _itemsToDisplayProvider.Activate(_itemsObservable, d);
    }

    private void SetItemsBindings(CompositeDisposable d)
    {
        // AutoRefresh makes an arrow connector's IsDragging change re-emit the filtered set, so
        // ToCollection yields a fresh snapshot and Any is computed again.
        _itemsObservable
            .Filter(x => x is ArrowConnectorViewModel)
            .AutoRefresh(x => ((ArrowConnectorViewModel) x).IsDragging)
            .ToCollection()
            .Select(
                x =>
                {
                    return x.Any(a =>
                    {
                        if (a is not ArrowConnectorViewModel arrow)
                            return false;

                        return arrow.IsDragging;
                    });
                })
            .ToProperty(this, nameof(IsAnyArrowConnectorDragging), out _isAnyArrowConnectorDragging)
            .DisposeWith(d);

        // Each IsDragging change on any item triggers a full scan of that item's flowchart Items,
        // so the result reflects all nodes rather than only the one that changed.
        _itemsObservable
            .WhenAnyPropertyChanged(nameof(NodeViewModel.IsDragging))
            .Select(x =>
            {
                return x.Flowchart.Items.Any(a =>
                {
                    if (a is not NodeViewModel { IsDragging: true })
                        return false;

                    return true;
                });
            })
            .ToProperty(this, nameof(IsAnyNodeDragging), out _isAnyNodeDragging)
            .DisposeWith(d);

        // The same pattern as above, keyed on IsDraggingOverContainer.
        _itemsObservable
            .WhenAnyPropertyChanged(nameof(NodeViewModel.IsDraggingOverContainer))
            .Select(x =>
            {
                return x.Flowchart.Items.Any(a =>
                {
                    if (a is not NodeViewModel { IsDraggingOverContainer: true })
                        return false;

                    return true;
                });
            })
            .ToProperty(this, nameof(IsAnyNodeDraggingOverContainer), out _isAnyNodeDraggingOverContainer)
            .DisposeWith(d);
    }

    // Item events ------------------------------------

    private void SubscribeOnItemEvents()
    {
        foreach (FlowchartItemViewModel item in _itemsSource.Items)
        {
            SubscribeOnItemEvent(item);
        }

        ItemAdded += SubscribeOnItemEvent;
        ItemRemoved += UnsubscribeFromItemEvent;
    }

    private void UnsubscribeFromItemEvents()
    {
        foreach (FlowchartItemViewModel item in _itemsSource.Items)
        {
            UnsubscribeFromItemEvent(item);
        }

        ItemAdded -= SubscribeOnItemEvent;
        ItemRemoved -= UnsubscribeFromItemEvent;
    }

    /// <summary>
    /// Only nodes get the bounds handler; every item gets the property-changed forwarder.
    /// </summary>
    private void SubscribeOnItemEvent(FlowchartItemViewModel item)
    {
        if (item is NodeViewModel node)
            node.BoundsChanged += HandleChildNodeBoundsChanged;

        item.PropertyChanged += HandleItemPropertyChanged;
    }

    private void UnsubscribeFromItemEvent(FlowchartItemViewModel item)
    {
        if (item is NodeViewModel node)
            node.BoundsChanged -= HandleChildNodeBoundsChanged;

        item.PropertyChanged -= HandleItemPropertyChanged;
    }

    // Handlers ----------------------

    private void HandleChildNodeBoundsChanged(object? sender, BoundsChangedEventArgs e)
    {
        // The cast holds because only NodeViewModel instances are given this handler.
        var node = (NodeViewModel) sender!;

        // Bounds changes outside a drag are ignored here. During a drag, the margins are
        // recomputed and NodePositionChangedOnDrag is raised with the node as sender.
        if (node.IsDragging)
        {
            UpdateCanvasMargins();
            NodePositionChangedOnDrag?.Invoke(node, EventArgs.Empty);
        }
    }

    private void HandleItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Re-raised with the original item as sender so listeners can tell which item changed.
        ItemPropertyChanged?.Invoke(sender, e);
    }

    private void HandleRootNodeBoundsChanged(object? sender, BoundsChangedEventArgs e)
    {
        // The canvas size follows the root container's bounds.
        Width = RootNode.Width;
        Height = RootNode.Height;
    }

    // Command methods ---------------------------

    private void CommandToDeselectAll()
    {
        _itemsSource.Edit(edit =>
        {
            foreach (FlowchartItemViewModel item in edit)
            {
                item.Deselect();
            }
        });
    }

    private async Task CommandToDeleteSelectedStepsAndArrowsAsync()
    {
        if (IsVisible)
        {
            var stepsToRemove = GetStepsToRemove();

            // ToArray runs the lazy GetStepsToRemove iterator once, before the script changes.
            Script?.DeleteSteps(stepsToRemove.ToArray(), true);
        }

        // Materialized because removing arrows below changes the item list that this query reads.
        var arrowsToDelete = Items
            .Where(x => x.IsSelected)
            .OfType<ArrowViewModel>()
            .ToList();

        foreach (ArrowViewModel arrow in arrowsToDelete)
        {
            // Read before Detach so that the notifications target the nodes the arrow connected.
            var startNode = arrow.StartArrowConnector.AttachedNode;
            var endNode = arrow.EndArrowConnector.AttachedNode;

            arrow.StartArrowConnector.Detach();
            arrow.EndArrowConnector.Detach();

            await arrow.RemoveFromFlowchartAsync();

            // Вызываем событие, чтобы обновить информацию о шагах
            if (startNode != null)
            {
                var args = new ConnectionChangedEventArgs(ConnectionAction.Detached, startNode, arrow.StartArrowConnector);
                startNode.InvokeConnectionChangedByUser(args);
            }

            if (endNode != null)
            {
                var args = new ConnectionChangedEventArgs(ConnectionAction.Detached, endNode, arrow.EndArrowConnector);
                endNode.InvokeConnectionChangedByUser(args);
            }
        }
    }

    /// <summary>
    /// Lazily yields each selected, deletable step whose parent has children, preceded by the run
    /// of ReturnFromContainer steps directly before it. For example, with the children [A, R1, R2,
    /// S] and S selected, the walk from index 2 yields R2 and R1, stops at A, and then yields S. A
    /// step without a parent or children yields nothing.
    /// </summary>
    private IEnumerable<AbstractStep> GetStepsToRemove()
    {
        // For now can't delete steps in containers from another one (e.g. from stage).
        var steps = Items
            .Where(x => x.IsSelected)
            .OfType<IStepProvider>()
            .Where(x => x.Step != null && x.Step.CanBeDeleted)
            .Select(x => x.Step);

        foreach (var step in steps)
        {
            var parentChilds = step.Parent?.Childs;
            if (parentChilds != null)
            {
                var index = step.Index;

                // Delete all "Return from container" before step.
                for (int i = index - 1; i >= 0; i--)
                {
                    var prevStep = parentChilds[i];
                    if (prevStep is not ExecutableStep { ActivityType: var type } || type != typeof(BR.Core.Base.ReturnFromContainer))
                        break;

                    yield return prevStep;
                }

                yield return step;
            }
        }
    }

    /// <summary>
    /// Records each stepped node's old data, lays out all nested nodes again, saves their
    /// positions, records the new data, and reports every move as a single dragged event on the
    /// root step.
    /// </summary>
    private void CommandToAlignSteps()
    {
        if (RootNode == null)
            return;

        var nestedNodes = RootNode.EnumerateNestedChildItems().OfType<NodeViewModel>();
        // ToList keeps the same data objects for the old and new snapshots. nestedNodes stays a
        // lazy query and is enumerated again below.
        var nodesDragData = nestedNodes.Where(n => n.Step != null).Select(n => new FlowchartNodeDragActionData(n)).ToList();

        foreach (var nodeDragData in nodesDragData)
        {
            nodeDragData.SetCurrentStepDataAsOld();
        }

        RootNode.RepositionChildNodesRecursive(true);

        foreach (NodeViewModel node in nestedNodes)
        {
            // No action record is created per node; the combined event at the end carries the
            // whole alignment.
            node.SaveStepPositionToModel(raiseActionRecordCreated: false);
        }

        foreach (var nodeDragData in nodesDragData)
        {
            nodeDragData.SetCurrentStepDataAsNew();
        }

        // Lazy projection, evaluated by whoever enumerates the event data.
        var stepsData = nodesDragData.Select(x => x.ToStepDragData());

        RootNode.Step?.RaiseFlowchartStepsDragged(stepsData);
    }
}
