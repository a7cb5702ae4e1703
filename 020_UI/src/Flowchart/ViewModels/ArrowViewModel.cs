/*
 * Keeps one arrow's drawn path in step with its two ends and the nodes they are attached to. The
 * ends (ArrowConnectorViewModel) own attachment and dragging. This class re-routes on each bounds
 * change of an end, and through UpdateConnectorPositions on each bounds change of an attached
 * node. That call snaps the ends to their nodes and then runs RecalculatePath. RecalculatePath
 * asks GridRouter for a route, falls back to a fixed six-point line when there is none, and
 * reports the result through the Path property change, PathRecalculated and BoundsChanged. Moving
 * the whole arrow with AddToPosition shifts the stored points instead of re-routing them.
 */
using System.Numerics;
using System.Reactive.Disposables;
using ReactiveUI;
using UI.Flowchart.Models;
using UI.Flowchart.Routing;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels;

/// <summary>
/// An arrow from a node connector to another node. Its path is routed around the displayed nodes
/// (<see cref="GridRouter"/>) whenever an end or a node it joins moves; while the arrow is
/// selected its bends are shown as <see cref="PathGraphNodes"/>.
/// </summary>
public sealed class ArrowViewModel : FlowchartItemViewModel
{
    private IReadOnlyList<Vector2> _path = [];
    private IReadOnlyList<PathGraphNodeViewModel> _pathGraphNodes = [];
    /// <summary>
    /// Router nodes of the last found route; empty after a fallback line, and the source of the
    /// bend handles shown while selected.
    /// </summary>
    private IReadOnlyList<Node> _routeNodes = [];
    private NodeConnectorViewModel _sourceNodeConnector;
    /// <summary>
    /// The nodes whose BoundsChanged this arrow is subscribed to; compared with the ends'
    /// AttachedNode to move those subscriptions.
    /// </summary>
    private NodeViewModel? _startNode;
    private NodeViewModel? _endNode;
    private bool _suspendArrowPathUpdate;

    public ArrowViewModel(NodeConnectorViewModel sourceNodeConnector, NodeViewModel? endNode, FlowchartViewModel flowchart, bool isEndBeingDragged)
        : base(flowchart)
    {
        _sourceNodeConnector = sourceNodeConnector;
        StartArrowConnector = new ArrowConnectorViewModel(this, isStart: true);
        EndArrowConnector = new ArrowConnectorViewModel(this, isStart: false);
        // Both ends are created before either is attached, because Attach calls back into
        // UpdateConnectorPositions, which reads both ends.
        StartArrowConnector.Attach(sourceNodeConnector.ParentNode);
        if (endNode is not null)
            EndArrowConnector.Attach(endNode);
        else
            EndArrowConnector.CenterPosOnCanvas = sourceNodeConnector.CenterPosOnCanvas;

        // Set after attaching, so UpdateConnectorPositions does not snap an end the user is
        // already dragging; only a true-to-false change completes a drag, so setting true here
        // attaches nothing.
        EndArrowConnector.IsDragging = isEndBeingDragged;
        StartArrowConnector.BoundsChanged += (_, _) => RecalculatePath();
        EndArrowConnector.BoundsChanged += (_, _) => RecalculatePath();

        this.WhenActivated(d =>
        {
            // WhenAnyValue emits at once, so the bend handles match the selection from activation
            // on.
            this.WhenAnyValue(x => x.IsSelected)
                .Subscribe(_ => UpdatePathGraphNodes())
                .DisposeWith(d);
        });
    }

    public event EventHandler<IEnumerable<Vector2>>? PathRecalculated;

    public ArrowConnectorViewModel StartArrowConnector { get; }

    public ArrowConnectorViewModel EndArrowConnector { get; }

    public NodeConnectorViewModel SourceNodeConnector => _sourceNodeConnector;

    /// <summary>The arrow is hidden with the nodes it joins (a collapsed container's children).</summary>
    public override bool Display => StartArrowConnector.AttachedNode?.Display != false && EndArrowConnector.AttachedNode?.Display != false;

    /// <summary>The points of the arrow on the canvas, from its start to its head.</summary>
    public IEnumerable<Vector2> Path => _path;

    public IEnumerable<PathGraphNodeViewModel> PathGraphNodes => _pathGraphNodes;

    /// <summary>Set while the arrow moves as a whole with the nodes it joins, so it is shifted instead of re-routed.</summary>
    public bool SuspendArrowPathUpdate
    {
        get => _suspendArrowPathUpdate;
        set
        {
            _suspendArrowPathUpdate = value;
            // Turning suspension off re-routes once, catching up with moves made while it was on.
            if (!value)
                RecalculatePath();
        }
    }

    public void UpdateSourceNodeConnector(NodeConnectorViewModel connector)
    {
        _sourceNodeConnector = connector;
        // Re-snaps the start end to the new connector (unless it is detached or being dragged) and
        // re-routes.
        UpdateConnectorPositions();
    }

    /// <summary>Adds the arrow and its two ends to the flowchart.</summary>
    public async Task AddToFlowchartAsync()
    {
        await Flowchart.AddItemToFlowchartAsync(this);
        await Flowchart.AddItemToFlowchartAsync(StartArrowConnector);
        await Flowchart.AddItemToFlowchartAsync(EndArrowConnector);
    }

    public async Task RemoveFromFlowchartAsync()
    {
        await Flowchart.RemoveItemFromFlowchartAsync(EndArrowConnector);
        await Flowchart.RemoveItemFromFlowchartAsync(StartArrowConnector);
        await Flowchart.RemoveItemFromFlowchartAsync(this);
    }

    public override void AddToPosition(float dx, float dy)
    {
        // Old bounds are taken before the shift so listeners get both. Each point moves by the
        // same vector, e.g. dx 10, dy -5 turns (100, 40) into (110, 35).
        var oldBounds = GetBounds();
        var shift = new Vector2(dx, dy);
        _path = _path.Select(p => p + shift).ToList();
        StartArrowConnector.AddToPosition(dx, dy);
        EndArrowConnector.AddToPosition(dx, dy);
        RaisePathChanged(oldBounds);
    }

    public override RectangleBounds GetBounds(float xOffset = 0, float yOffset = 0)
    {
        // Before any path exists, the bounds span the two ends. The offsets move the origin but
        // not the size: points (0,0) and (20,50) with offsets 5, 5 give Left 5, Top 5, Width 20,
        // Height 50.
        var points = _path.Count > 0 ? _path : [StartArrowConnector.CenterPosOnCanvas, EndArrowConnector.CenterPosOnCanvas];
        float left = points.Min(p => p.X), top = points.Min(p => p.Y);
        return new RectangleBounds(left + xOffset, top + yOffset, points.Max(p => p.X) - left, points.Max(p => p.Y) - top);
    }

    /// <summary>Puts the attached ends on their nodes: the start on the source connector, the end on the top of its node.</summary>
    internal void UpdateConnectorPositions()
    {
        // Subscriptions move only when an attached node has changed: the old nodes are unhooked
        // before the new ones are hooked.
        if (_startNode != StartArrowConnector.AttachedNode || _endNode != EndArrowConnector.AttachedNode)
        {
            if (_startNode is not null)
                _startNode.BoundsChanged -= HandleAttachedNodeBoundsChanged;
            if (_endNode is not null)
                _endNode.BoundsChanged -= HandleAttachedNodeBoundsChanged;

            _startNode = StartArrowConnector.AttachedNode;
            _endNode = EndArrowConnector.AttachedNode;
            if (_startNode is not null)
                _startNode.BoundsChanged += HandleAttachedNodeBoundsChanged;
            if (_endNode is not null)
                _endNode.BoundsChanged += HandleAttachedNodeBoundsChanged;
        }

        // An end being dragged is left where the pointer put it.
        if (StartArrowConnector.IsAttached && !StartArrowConnector.IsDragging)
            StartArrowConnector.CenterPosOnCanvas = SourceNodeConnector.CenterPosOnCanvas;

        if (EndArrowConnector.AttachedNode is { } endNode && !EndArrowConnector.IsDragging)
        {
            var b = endNode.GetBounds();
            // The end snaps to the middle of the node's top edge: bounds Left 100, Top 50, Width
            // 80 give (140, 50).
            EndArrowConnector.CenterPosOnCanvas = new Vector2(b.Left + (b.Width / 2), b.Top);
        }

        RecalculatePath();
    }

    /// <summary>Routes the arrow around the displayed nodes that contain neither of its ends.</summary>
    internal void RecalculatePath()
    {
        // While suspended the stored path is kept as it is and no change is reported.
        if (SuspendArrowPathUpdate)
            return;

        var oldBounds = GetBounds();
        var start = StartArrowConnector.CenterPosOnCanvas;
        var end = EndArrowConnector.CenterPosOnCanvas;
        // The ends' nodes and their parents (from EnumerateParents(true)) are not obstacles, so a
        // container holding an end does not block its own arrow.
        var joined = new[] { StartArrowConnector.AttachedNode, EndArrowConnector.AttachedNode }
            .OfType<NodeViewModel>()
            .SelectMany(n => n.EnumerateParents(true))
            .ToHashSet();
        // The root container is never an obstacle. Each obstacle is padded by half a cell on every
        // side: with cell size c, bounds (100, 100, 60, 40) become (100 - c/2, 100 - c/2, 60 + c,
        // 40 + c).
        var obstacles = Flowchart.Nodes
            .Where(n => n.Display && !joined.Contains(n) && !(n is ContainerNodeViewModel { IsRoot: true }))
            .Select(n => n.GetBounds(-GridRouter.CellSize / 2, -GridRouter.CellSize / 2))
            .Select(b => new RectangleBounds(b.Left, b.Top, b.Width + GridRouter.CellSize, b.Height + GridRouter.CellSize))
            .ToList();
        // Leave the source downwards (or sideways for a side connector) and enter the target from above.
        var exit = start + (SourceNodeConnector.Side == Enums.NodeSide.Right ? new Vector2(GridRouter.CellSize, 0) : new Vector2(0, GridRouter.CellSize));
        // The target is entered from a point one cell above the end.
        var entry = end - new Vector2(0, GridRouter.CellSize);
        var route = GridRouter.FindPath(exit, entry, obstacles);
        // With no route, the line jogs at mid-height between exit and entry: exit (0, 20) and
        // entry (100, 80) add (0, 50) and (100, 50).
        _path = route is null
            ? [start, exit, new Vector2(exit.X, (exit.Y + entry.Y) / 2), new Vector2(entry.X, (exit.Y + entry.Y) / 2), entry, end]
            : [start, .. route.Select(n => n.Position), end];
        // A fallback line has no router nodes, so it shows no bend handles.
        _routeNodes = route ?? [];
        UpdatePathGraphNodes();
        RaisePathChanged(oldBounds);
    }

    private void UpdatePathGraphNodes()
    {
        // Fresh handle view models are built on each call, and only for a selected arrow.
        _pathGraphNodes = IsSelected
            ? _routeNodes.Select(n => new PathGraphNodeViewModel(n, Flowchart)).ToList()
            : [];
    }

    /// <summary>
    /// Order of notification: the Path property first, then PathRecalculated with the current
    /// points, then BoundsChanged with the old and new bounds.
    /// </summary>
    private void RaisePathChanged(RectangleBounds oldBounds)
    {
        this.RaisePropertyChanged(nameof(Path));
        PathRecalculated?.Invoke(this, _path);
        RaiseBoundsChanged(new BoundsChangedEventArgs(oldBounds, GetBounds()));
    }

    /// <summary>
    /// Any move or resize of an attached node re-snaps the ends and re-routes the arrow.
    /// </summary>
    private void HandleAttachedNodeBoundsChanged(object? sender, BoundsChangedEventArgs e) => UpdateConnectorPositions();
}
