using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Numerics;
using System.Reactive;
using System.Reactive.Disposables;
using BR.Logic;
using ReactiveUI;
using UI.Flowchart.Enums;
using UI.Flowchart.Interfaces;
using UI.Flowchart.Models;
using UI.Flowchart.Services.ArrowsGenerators;
using UI.Flowchart.Services.ScriptModifiers;
using UI.Flowchart.Services.StepNodes;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A step's box on the flowchart. Its position is absolute on the canvas and kept at or after
/// <see cref="MinX"/>/<see cref="MinY"/> (inside its container). While active it runs its drag,
/// z-order and position services and the script modifiers of its connectors; its arrows generator
/// is activated by the flowchart once the script is loaded.
/// </summary>
public abstract class NodeViewModel : FlowchartItemViewModel, IStepProvider, INode
{
    private protected readonly FlowchartViewModel _flowchart;
    protected readonly List<NodeConnectorViewModel> _nodeConnectors = [];
    private readonly ObservableCollection<ArrowConnectorViewModel> _outputConnectionsSource = [];
    private readonly PositionSynchronizationService _positionSynchronizationService;
    private readonly NodeZIndexUpdater _zIndexUpdater;
    private float _x;
    private float _y;
    private float _width;
    private float _height;
    private float _minX = float.NegativeInfinity;
    private float _minY = float.NegativeInfinity;
    private bool _isDragging;
    private bool _isBeingDropped;
    private bool _isAnyConnectorAttachingToStep;
    private string? _comment;
    private ContainerNodeViewModel? _parentContainerNode;

    protected NodeViewModel(ContainerNodeViewModel? parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(flowchart)
    {
        _flowchart = flowchart;
        _parentContainerNode = parentContainerNode;
        Step = step;
        OutputConnections = new ReadOnlyObservableCollection<ArrowConnectorViewModel>(_outputConnectionsSource);
        NodeDragService = new NodeDragService(this);
        _zIndexUpdater = new NodeZIndexUpdater(this);
        _positionSynchronizationService = new PositionSynchronizationService(this);
        DropCommand = ReactiveCommand.Create<Vector2>(pos => Flowchart.DropSelectedNodes(pos));

        InitConnectors();
        ArrowsGenerator = InitArrowsGenerator();
        var scriptModifiers = new List<INodeConnectorScriptModifier>();
        CreateScriptModifiers(scriptModifiers);

        this.WhenActivated(d =>
        {
            NodeDragService.Activate(d);
            _zIndexUpdater.Activate();
            _positionSynchronizationService.Activate();
            foreach (var modifier in scriptModifiers)
                modifier.Activate(d);

            if (Step is not null)
                Step.PropertyChanged += HandleStepPropertyChanged;

            Disposable.Create(() =>
            {
                if (Step is not null)
                    Step.PropertyChanged -= HandleStepPropertyChanged;

                foreach (var modifier in scriptModifiers)
                    modifier.Deactivate();
                ArrowsGenerator?.Deactivate();
                _positionSynchronizationService.Deactivate();
                _zIndexUpdater.Deactivate();
                NodeDragService.Deactivate();
            }).DisposeWith(d);
        });
    }

    internal event EventHandler<ConnectionChangedEventArgs>? ConnectionChangedByUser;

    internal event EventHandler<ParentChangedEventArgs>? ParentChanged;

    /// <summary>The node's step; null for the start and end nodes, which stand for no step.</summary>
    public AbstractStep Step { get; }

    public float X => _x;

    public float Y => _y;

    public float Width => _width;

    public float Height => _height;

    public float MinX
    {
        get => _minX;
        private set => this.RaiseAndSetIfChanged(ref _minX, value);
    }

    public float MinY
    {
        get => _minY;
        private set => this.RaiseAndSetIfChanged(ref _minY, value);
    }

    /// <summary>The node's place among its container's child nodes.</summary>
    public int Index => ParentContainerNode?.ChildNodes.IndexOf(this) ?? 0;

    public int GlobalIndex => Step?.GlobalIndex ?? 0;

    /// <summary>Whether the shown node and its ancestors are expanded; a hidden (go-to) node overrides it.</summary>
    public override bool Display => ParentContainerNode is null || (ParentContainerNode.Display && ParentContainerNode.IsExpanded);

    public virtual bool AllowDrag => Step?.IsDragable ?? false;

    /// <summary>Whether the node can be dropped into another container (with Ctrl held).</summary>
    public virtual bool AllowDragOverContainer => Step?.IsDragable ?? false;

    public bool IsDragging
    {
        get => _isDragging;
        set => this.RaiseAndSetIfChanged(ref _isDragging, value);
    }

    public bool IsBeingDropped
    {
        get => _isBeingDropped;
        set => this.RaiseAndSetIfChanged(ref _isBeingDropped, value);
    }

    public bool IsEffectivelyEnabled => EnumerateParents(true).All(n => n.Step?.EnableStatus != false);

    public bool HasErrors => Step?.HaveErrors ?? false;

    /// <summary>A step that cannot be resolved runs with a failure; its node is marked.</summary>
    public bool HasWarnings => Step is UnresolvedStep;

    /// <summary>Set while an arrow end is dragged over the node.</summary>
    public bool IsAnyConnectorAttachingToStep
    {
        get => _isAnyConnectorAttachingToStep;
        internal set => this.RaiseAndSetIfChanged(ref _isAnyConnectorAttachingToStep, value);
    }

    public bool IsAnyNestedChildHasBreakpoint => EnumerateNestedChildItems().OfType<NodeViewModel>().Any(n => n.Step?.HaveBreakPoint == true);

    public bool IsAnyNestedChildHasError => EnumerateNestedChildItems().OfType<NodeViewModel>().Any(n => n.HasErrors);

    /// <summary>Whether the node is laid out and kept inside its container (the root is not).</summary>
    public virtual bool ParticipatesInReposition => ParentContainerNode is not null;

    public bool IsWithinContainer => ParentContainerNode is not null;

    /// <summary>Whether the node keeps its position in its step; the root, start and end nodes keep none.</summary>
    internal virtual bool SavesPositionToStep => Step?.Parent is not null;

    public ContainerNodeViewModel? ParentContainerNode => _parentContainerNode;

    internal INodeArrowsGenerator? ArrowsGenerator { get; }

    internal NodeDragService NodeDragService { get; }

    public IEnumerable<NodeConnectorViewModel> NodeConnectors => _nodeConnectors;

    public NodeConnectorViewModel? BottomMiddleNodeConnector { get; protected set; }

    public NodeConnectorViewModel? RightMiddleNodeConnector { get; protected set; }

    /// <summary>The starts of the arrows that leave this node.</summary>
    public ReadOnlyObservableCollection<ArrowConnectorViewModel> OutputConnections { get; }

    public ReactiveCommand<Vector2, Unit> DropCommand { get; }

    public virtual string? Comment
    {
        get => _comment;
        set => this.RaiseAndSetIfChanged(ref _comment, value);
    }

    internal void InvokeConnectionChangedByUser(ConnectionChangedEventArgs e) => ConnectionChangedByUser?.Invoke(this, e);

    public void SetPosition(float x, float y)
    {
        x = MathF.Max(x, MinX);
        y = MathF.Max(y, MinY);
        if (x == _x && y == _y)
            return;

        var oldBounds = GetBounds();
        _x = x;
        _y = y;
        this.RaisePropertyChanged(nameof(X));
        this.RaisePropertyChanged(nameof(Y));
        RaiseBoundsChanged(new BoundsChangedEventArgs(oldBounds, GetBounds()));
    }

    public override void AddToPosition(float dx, float dy) => SetPosition(X + dx, Y + dy);

    void INode.AddToPosition(Vector2 value) => AddToPosition(value.X, value.Y);

    public override RectangleBounds GetBounds(float xOffset = 0, float yOffset = 0) => new(X + xOffset, Y + yOffset, Width, Height);

    /// <summary>
    /// The nested child nodes of a container, with the arrows that join two of them (or the
    /// container and one of them); they move with it.
    /// </summary>
    public virtual IEnumerable<FlowchartItemViewModel> EnumerateNestedChildItems() => [];

    public IEnumerable<NodeViewModel> EnumerateParents(bool includeSelf)
    {
        if (includeSelf)
            yield return this;

        for (var parent = ParentContainerNode; parent is not null; parent = parent.ParentContainerNode)
            yield return parent;
    }

    /// <summary>The outermost selected container holding this node; null when none is selected.</summary>
    public NodeViewModel? GetTopLevelSelectedParent() => EnumerateParents(false).LastOrDefault(n => n.IsSelected);

    /// <summary>The node an arrow to this node's place really leads to: the node itself, or a go-to's target.</summary>
    public virtual NodeViewModel? GetTargetNode() => this;

    public void RemoveMinPos()
    {
        MinX = float.NegativeInfinity;
        MinY = float.NegativeInfinity;
    }

    public void SetMinPos(float x, float y)
    {
        MinX = x;
        MinY = y;
    }

    /// <summary>Keeps the node inside its container's content area; a root child has no limit.</summary>
    public void SetMinPosRelativeToParent()
    {
        if (ParentContainerNode is not { IsRoot: false } parent)
        {
            RemoveMinPos();
            return;
        }

        SetMinPos(parent.X + ContainerNodeViewModel.Padding, parent.Y + parent.HeaderHeight + ContainerNodeViewModel.Padding);
    }

    public void SaveStepPositionToModel(bool raiseActionRecordCreated)
    {
        if (SavesPositionToStep)
            _positionSynchronizationService.SetStepPosition(this, raiseActionRecordCreated);
    }

    internal void SetParent(ContainerNodeViewModel? parent)
    {
        var oldParent = _parentContainerNode;
        if (oldParent == parent)
            return;

        _parentContainerNode = parent;
        ParentChanged?.Invoke(this, new ParentChangedEventArgs(oldParent!, parent!));
        this.RaisePropertyChanged(nameof(ParentContainerNode));
        this.RaisePropertyChanged(nameof(IsWithinContainer));
    }

    internal void AddConnection(ArrowConnectorViewModel connector)
    {
        if (connector.IsStart && !_outputConnectionsSource.Contains(connector))
            _outputConnectionsSource.Add(connector);
    }

    internal void RemoveConnection(ArrowConnectorViewModel connector) => _outputConnectionsSource.Remove(connector);

    protected void SetSizeCore(float width, float height)
    {
        if (width == _width && height == _height)
            return;

        var oldBounds = GetBounds();
        _width = width;
        _height = height;
        this.RaisePropertyChanged(nameof(Width));
        this.RaisePropertyChanged(nameof(Height));
        RaiseBoundsChanged(new BoundsChangedEventArgs(oldBounds, GetBounds()));
    }

    private protected virtual INodeArrowsGenerator? InitArrowsGenerator() => null;

    /// <summary>A node has a bottom connector, its default output.</summary>
    private protected virtual void InitConnectors()
    {
        BottomMiddleNodeConnector = new NodeConnectorViewModel(this, _flowchart, NodeSide.Bottom);
        _nodeConnectors.Add(BottomMiddleNodeConnector);
    }

    internal virtual NodeConnectorViewModel? GetDefaultOutputConnector() => BottomMiddleNodeConnector;

    /// <summary>
    /// An arrow drawn from the bottom connector becomes a go-to or return step after the node's
    /// step; the start and end nodes, which have no step, and the root edit nothing.
    /// </summary>
    private protected virtual void CreateScriptModifiers(List<INodeConnectorScriptModifier> scriptModifiers)
    {
        if (Step?.Parent is not null)
            scriptModifiers.Add(new GoToAndReturnBasedScriptModifier<NodeConnectorViewModel>(this));
    }

    private void HandleStepPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(AbstractStep.GlobalIndex):
                this.RaisePropertyChanged(nameof(GlobalIndex));
                break;
            case nameof(AbstractStep.EnableStatus):
                this.RaisePropertyChanged(nameof(IsEffectivelyEnabled));
                break;
            case nameof(AbstractStep.HaveErrors):
                this.RaisePropertyChanged(nameof(HasErrors));
                foreach (var parent in EnumerateParents(false))
                    parent.RaisePropertyChanged(nameof(IsAnyNestedChildHasError));
                break;
            case nameof(AbstractStep.HaveBreakPoint):
                foreach (var parent in EnumerateParents(false))
                    parent.RaisePropertyChanged(nameof(IsAnyNestedChildHasBreakpoint));
                break;
        }
    }
}
