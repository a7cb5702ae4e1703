using System.Collections.ObjectModel;
using System.Numerics;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Dependencies;
using BR.Logic;
using ReactiveUI;
using UI.Flowchart.Enums;
using UI.Flowchart.Models.EventArgs;
using UI.Flowchart.Services.ArrowsGenerators;
using UI.Flowchart.Services.ScriptModifiers;
using UI.Flowchart.Services.StepNodes.Container;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;

namespace UI.Flowchart.ViewModels.StepNodes.Containers;

/// <summary>
/// A container step's frame (loop, group, branch, ...) holding its children's nodes in step order;
/// the root container holds the whole script between the start and end nodes. The frame grows to
/// fit its children; it is at least as wide as a step and tall enough for its header.
/// </summary>
public class ContainerNodeViewModel : NodeViewModel
{
    internal const float Padding = 20;
    internal const float Spacing = 40;
    private const float DefaultHeaderHeight = 50;
    private const float EmptyContentHeight = 60;

    private readonly ObservableCollection<NodeViewModel> _childNodes = [];
    private readonly DragOverValidator _dragOverValidator;
    private bool _isExpanded = true;
    private bool _isDragOver;
    private bool _isDragOverValid;

    public ContainerNodeViewModel(ContainerNodeViewModel? parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
        _dragOverValidator = new DragOverValidator(this);
        SetSizeCore((float)flowchart.Settings.StepInitialWidth, HeaderHeight + EmptyContentHeight);
    }

    internal event EventHandler<ChildCollectionChangedEventArgs>? ChildCollectionChanged;

    public IList<NodeViewModel> ChildNodes => _childNodes;

    public IEnumerable<NodeViewModel> NestedChildNodes
        => _childNodes.SelectMany(c => c is ContainerNodeViewModel container ? container.NestedChildNodes.Prepend(c) : [c]);

    public bool IsRoot => ParentContainerNode is null;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value)
                return;

            this.RaiseAndSetIfChanged(ref _isExpanded, value);
            foreach (var child in NestedChildNodes)
                child.RaisePropertyChanged(nameof(Display));

            UpdateSize(true);
        }
    }

    /// <summary>Set while nodes are dragged over the frame (with Ctrl held).</summary>
    public bool IsDragOver
    {
        get => _isDragOver;
        set => this.RaiseAndSetIfChanged(ref _isDragOver, value);
    }

    /// <summary>Whether the nodes dragged over the frame may be dropped into it.</summary>
    public bool IsDragOverValid
    {
        get => _isDragOverValid;
        private set => this.RaiseAndSetIfChanged(ref _isDragOverValid, value);
    }

    public bool HasChilds => _childNodes.Any(c => c.Display);

    /// <summary>
    /// Whether the pointer that drags nodes over containers is over the frame. The pointer holds the
    /// dragged box anywhere inside it, so the box's middle stands for it.
    /// </summary>
    public bool IsMouseWithinBounds
        => Flowchart.Nodes.FirstOrDefault(n => n.IsDraggingOverContainer) is { } dragged
           && BoundsContains(new Vector2(dragged.X + (dragged.Width / 2), dragged.Y + (dragged.Height / 2)), 0);

    public float HeaderHeight => IsRoot ? 0 : DefaultHeaderHeight;

    public NodeConnectorViewModel? InternalHeaderConnector { get; private set; }

    public override IEnumerable<FlowchartItemViewModel> EnumerateNestedChildItems()
    {
        var nodes = NestedChildNodes.ToList();
        var joined = nodes.Append(this).ToHashSet();
        var arrows = Flowchart.Items.OfType<ArrowViewModel>()
            .Where(a => a.StartArrowConnector.AttachedNode is { } s && joined.Contains(s)
                        && a.EndArrowConnector.AttachedNode is { } e && joined.Contains(e));
        return nodes.Cast<FlowchartItemViewModel>().Concat(arrows);
    }

    public bool BoundsContains(Vector2 point, float margin) => GetBounds().Contains(point, margin);

    /// <summary>
    /// Moves a dragged node into this frame, before the first shown child whose box is below it (or
    /// last, before the end node); its step follows with <see cref="DropSteps"/>.
    /// </summary>
    public void AddNodeBeingDropped(NodeViewModel node)
    {
        node.ParentContainerNode?.RemoveChildNode(node);
        var next = _childNodes.FirstOrDefault(c => c is EndNodeViewModel || (c.Display && c.Step is not null && c.Y > node.Y));
        InsertChildNode(next is null ? _childNodes.Count : _childNodes.IndexOf(next), node);
        node.SetMinPosRelativeToParent();
        UpdateSize(true);
    }

    /// <summary>
    /// Puts the steps into this container's step where <see cref="AddNodeBeingDropped"/> put the
    /// first one's node: before the step of the next child node, or last. A box dropped last joins no
    /// flow: when the container's last step would fall through to the dropped one, a "return from
    /// container" step is put before them, and returned in <paramref name="precedingReturnSteps"/>.
    /// </summary>
    public void DropSteps(IEnumerable<AbstractStep> steps, out List<AbstractStep>? precedingReturnSteps)
    {
        precedingReturnSteps = null;
        var stepsToDrop = steps.ToList();
        int index = _childNodes.SkipWhile(c => c.Step != stepsToDrop[0]).Skip(1).FirstOrDefault(c => c.Step is not null)?.Step.Index ?? Step.Childs.Count;
        if (index == Step.Childs.Count && Step.Childs.LastOrDefault() is { } last && !JumpNodeViewModel.IsJumpStep(last))
        {
            var returnStep = StepFactory.Create(new ReturnFromContainer());
            Step.Add(returnStep, false);
            precedingReturnSteps = [returnStep];
            index++;
        }

        Step.Insert(index, stepsToDrop, false);
    }

    /// <summary>
    /// Lays the children out top to bottom, each container laying out its own (a collapsed one too,
    /// so its children are in place when it expands), and fits the frames.
    /// </summary>
    public void RepositionChildNodesRecursive(bool animate)
    {
        float x = X + Padding;
        float y = Y + HeaderHeight + Padding;
        foreach (var child in _childNodes.Where(c => c is not JumpNodeViewModel))
        {
            child.RemoveMinPos();
            float dx = x - child.X, dy = y - child.Y;
            child.SetPosition(x, y);
            if (child is ContainerNodeViewModel container)
                container.RepositionChildNodesRecursive(animate);
            else
                child.NodeDragService.ShiftChildItems(dx, dy);

            child.SetMinPosRelativeToParent();
            y += child.Height + Spacing;
        }

        UpdateSize(false);
    }

    /// <summary>
    /// Fits the frame to its children (none while it is collapsed; a frame inside a collapsed one
    /// keeps its size); with <paramref name="isRecursive"/> its containers too.
    /// </summary>
    public void UpdateSize(bool isRecursive)
    {
        var children = _childNodes.Where(c => IsExpanded && c is not JumpNodeViewModel).ToList();
        float minWidth = IsRoot ? 0 : (float)Flowchart.Settings.StepInitialWidth;
        float width = children.Count == 0 ? minWidth : MathF.Max(minWidth, children.Max(c => c.X + c.Width) + Padding - X);
        float height = !IsExpanded ? HeaderHeight
            : children.Count == 0 ? HeaderHeight + EmptyContentHeight
            : MathF.Max(HeaderHeight + EmptyContentHeight, children.Max(c => c.Y + c.Height) + Padding - Y);
        SetSizeCore(width, height);
        this.RaisePropertyChanged(nameof(HasChilds));
        if (isRecursive)
            ParentContainerNode?.UpdateSize(true);
    }

    public void ValidateDragOver(IEnumerable<IActivityInfo> activityInfos)
        => IsDragOverValid = _dragOverValidator.Validate(activityInfos);

    internal void InsertChildNode(int index, NodeViewModel node)
    {
        node.SetParent(this);
        _childNodes.Insert(index, node);
        ChildCollectionChanged?.Invoke(this, new ChildCollectionChangedEventArgs(node, ChildCollectionChangedAction.Added));
    }

    internal void RemoveChildNode(NodeViewModel node)
    {
        if (_childNodes.Remove(node))
            ChildCollectionChanged?.Invoke(this, new ChildCollectionChangedEventArgs(node, ChildCollectionChangedAction.Removed));
    }

    /// <summary>Moves a child node to another place among the children (its step moved).</summary>
    internal void MoveChildNode(int newIndex, NodeViewModel node)
    {
        int oldIndex = _childNodes.IndexOf(node);
        if (oldIndex < 0 || oldIndex == newIndex)
            return;

        _childNodes.Move(oldIndex, newIndex);
        ChildCollectionChanged?.Invoke(this, new ChildCollectionChangedEventArgs(node, ChildCollectionChangedAction.Added));
    }

    private protected override INodeArrowsGenerator? InitArrowsGenerator() => new ContainerNodeArrowsGenerator(this);

    /// <summary>A container has its bottom output and, under its header, the connector to its first child.</summary>
    private protected override void InitConnectors()
    {
        base.InitConnectors();
        if (Step.Parent is null)
            return;

        InternalHeaderConnector = new InternalContainerHeaderConnectorViewModel(this, _flowchart, NodeSide.Bottom);
        _nodeConnectors.Add(InternalHeaderConnector);
    }

    private protected override void CreateScriptModifiers(List<INodeConnectorScriptModifier> scriptModifiers)
    {
        base.CreateScriptModifiers(scriptModifiers);
        if (Step.Parent is not null)
            scriptModifiers.Add(new InternalContainerHeaderConnectorScriptModifier(this));
    }
}
