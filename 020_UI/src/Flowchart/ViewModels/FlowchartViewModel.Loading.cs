using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using BR.Logic.Scripting.Base;
using BR.Logic.Steps.Events;
using DynamicData;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.IfElse;
using UI.Flowchart.ViewModels.StepNodes.Containers.Conditional.Switch;

namespace UI.Flowchart.ViewModels;

/// <summary>
/// Building the node tree from a script's step tree, and keeping it in step with the script.
/// </summary>
public sealed partial class FlowchartViewModel
{
    private readonly Dictionary<AbstractStep, NodeViewModel> _stepNodes = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Shows the script: a node for each step (go-to and return steps as hidden nodes the arrows
    /// lead through), a start and an end node in the root, laid out top to bottom where the steps
    /// keep no position. Then the flowchart is activated, the arrows are generated, and every later
    /// change of the script's steps is followed.
    /// </summary>
    public async Task LoadScriptAsync(Script script)
    {
        UnloadScript();
        script.Renumber();
        Script = script;
        ScriptLoaded = false;

        var root = new ContainerNodeViewModel(null, script.Logic, this);
        RootNode = root;
        _stepNodes[script.Logic] = root;
        await AddItemToFlowchartAsync(root);

        var start = new StartNodeViewModel(root, this);
        root.InsertChildNode(0, start);
        await AddItemToFlowchartAsync(start);
        for (int i = 0; i < script.Logic.Childs.Count; i++)
            root.InsertChildNode(i + 1, await CreateNodeTreeAsync(root, script.Logic.Childs[i]));

        var end = new EndNodeViewModel(root, null!, this);
        root.InsertChildNode(root.ChildNodes.Count, end);
        await AddItemToFlowchartAsync(end);

        root.RepositionChildNodesRecursive(false);
        foreach (var node in root.NestedChildNodes.ToList())
            MoveToSavedPosition(node);

        FitContainers(root);
        Activator.Activate();
        ScriptLoaded = true;
        ActivateArrowsGenerators(Nodes.ToList());
        await UpdateAllArrowsAsync();
        UpdateCanvasMargins();
        script.OnLogicManipulation += HandleLogicManipulation;
    }

    /// <summary>Stops following the script and removes its nodes and arrows.</summary>
    public void UnloadScript()
    {
        if (Script is not null)
            Script.OnLogicManipulation -= HandleLogicManipulation;

        if (RootNode is not null)
            Activator.Deactivate();

        ScriptLoaded = false;
        _stepNodes.Clear();
        _itemsSource.Clear();
    }

    /// <summary>
    /// The node of the step, and the nodes of its children inside it, all added to the flowchart;
    /// the caller puts the node into its container.
    /// </summary>
    private async Task<NodeViewModel> CreateNodeTreeAsync(ContainerNodeViewModel parent, AbstractStep step)
    {
        NodeViewModel node = step switch
        {
            CommentStep comment => new CommentNodeViewModel(parent, comment, this),
            ExecutableStep { ActivityType: var type } executable when type == typeof(ConditionalGoTo) => new ConditionalGoToNodeViewModel(parent, executable, this),
            ExecutableStep executable when JumpNodeViewModel.IsJumpStep(executable) => new JumpNodeViewModel(parent, executable, this),
            ExecutableStep { ActivityType: var type } when type == typeof(If) => new IfNodeViewModel(parent, step, this),
            ExecutableStep { ActivityType: var type } when type == typeof(BR.Core.Base.Switch) => new SwitchNodeViewModel(parent, step, this),
            { CanHasChilds: true } => new ContainerNodeViewModel(parent, step, this),
            _ => new SingleNodeViewModel(parent, step, this),
        };
        _stepNodes[step] = node;
        await AddItemToFlowchartAsync(node);
        if (node is ContainerNodeViewModel container)
        {
            for (int i = 0; i < step.Childs.Count; i++)
                container.InsertChildNode(i, await CreateNodeTreeAsync(container, step.Childs[i]));
        }

        return node;
    }

    /// <summary>Moves the node, and its children with it, to the position its step keeps, if any.</summary>
    private static void MoveToSavedPosition(NodeViewModel node)
    {
        if (!node.SavesPositionToStep || node.Step?.PositionOnFlowchart is not { } position)
            return;

        float dx = position.X - node.X, dy = position.Y - node.Y;
        node.RemoveMinPos();
        node.SetPosition(position.X, position.Y);
        node.NodeDragService.ShiftChildItems(dx, dy);
    }

    /// <summary>Fits every frame to its children, innermost first, and keeps each node inside its frame.</summary>
    private static void FitContainers(ContainerNodeViewModel container)
    {
        foreach (var child in container.ChildNodes)
        {
            if (child is ContainerNodeViewModel childContainer)
                FitContainers(childContainer);
        }

        container.UpdateSize(false);
        foreach (var child in container.ChildNodes)
            child.SetMinPosRelativeToParent();
    }

    /// <summary>
    /// Activates the generators with arrow generation held back: a generator that finds its nodes
    /// already on the flowchart as it subscribes would otherwise add arrows before its own
    /// subscription to the items is complete. The arrows are generated afterwards.
    /// </summary>
    private void ActivateArrowsGenerators(IEnumerable<NodeViewModel> nodes)
    {
        bool suspended = SuspendArrowsGeneration;
        SuspendArrowsGeneration = true;
        try
        {
            foreach (var node in nodes)
                node.ArrowsGenerator?.Activate();
        }
        finally
        {
            SuspendArrowsGeneration = suspended;
        }
    }

    private async Task UpdateAllArrowsAsync()
    {
        // The script is whole again when its change is reported, so the arrows may follow it even
        // while a script modifier still holds their generation back.
        bool suspended = SuspendArrowsGeneration;
        SuspendArrowsGeneration = false;
        try
        {
            foreach (var node in Nodes.ToList())
            {
                if (node.ArrowsGenerator is not null)
                    await node.ArrowsGenerator.UpdateArrowsAsync();
            }
        }
        finally
        {
            SuspendArrowsGeneration = suspended;
        }
    }

    private async void HandleLogicManipulation(object? sender, StepManipulationEventArgs e)
    {
        if (e is FlowchartStepsDragEventArgs or FlowchartStepResizeEventArgs)
            return;

        await SynchronizeNodesAsync();
    }

    /// <summary>
    /// Brings the node tree in line with the step tree: nodes for new steps (placed under their
    /// previous sibling unless their step keeps a position), nodes moved with their steps, and
    /// nodes of deleted steps removed with their arrows; then the arrows are regenerated.
    /// </summary>
    private async Task SynchronizeNodesAsync()
    {
        if (Script is null || RootNode is null)
            return;

        // The node generators would otherwise answer each added or removed node with arrows of a
        // half-synchronized tree; all arrows are generated once the tree is whole.
        bool suspended = SuspendArrowsGeneration;
        SuspendArrowsGeneration = true;
        var created = new List<NodeViewModel>();
        await SynchronizeChildNodesAsync(RootNode, created);

        var steps = new ScriptWalker(Script).AllSteps.ToHashSet();
        foreach (var (step, node) in _stepNodes.Where(p => p.Value != RootNode && !steps.Contains(p.Key)).ToList())
        {
            _stepNodes.Remove(step);
            node.ArrowsGenerator?.Deactivate();
            foreach (var arrow in node.ArrowsGenerator?.GeneratedOutputArrows.ToList() ?? [])
                await node.ArrowsGenerator!.RemoveArrowAsync(arrow);

            await RemoveItemFromFlowchartAsync(node);
        }

        foreach (var node in created)
            PlaceNewNode(node);

        ActivateArrowsGenerators(created);
        SuspendArrowsGeneration = suspended;

        await UpdateAllArrowsAsync();
        UpdateCanvasMargins();
    }

    private async Task SynchronizeChildNodesAsync(ContainerNodeViewModel container, List<NodeViewModel> created)
    {
        var step = container.Step;
        foreach (var stale in container.ChildNodes.Where(n => n.Step is not null && n.Step.Parent != step).ToList())
            container.RemoveChildNode(stale);

        int offset = container.IsRoot ? 1 : 0;
        for (int i = 0; i < step.Childs.Count; i++)
        {
            var childStep = step.Childs[i];
            if (!_stepNodes.TryGetValue(childStep, out var node))
            {
                node = await CreateNodeTreeAsync(container, childStep);
                created.Add(node);
            }

            if (container.ChildNodes.Contains(node))
            {
                container.MoveChildNode(i + offset, node);
            }
            else
            {
                container.InsertChildNode(i + offset, node);
                node.SetMinPosRelativeToParent();
            }

            if (node is ContainerNodeViewModel childContainer && !created.Contains(node))
                await SynchronizeChildNodesAsync(childContainer, created);
        }
    }

    /// <summary>Puts a node made for a new step where its step keeps it, or under its previous shown sibling.</summary>
    private void PlaceNewNode(NodeViewModel node)
    {
        var parent = node.ParentContainerNode!;
        node.RemoveMinPos();
        var previous = parent.ChildNodes.Take(node.Index).LastOrDefault(n => n.Display);
        float x = previous?.X ?? parent.X + ContainerNodeViewModel.Padding;
        float y = previous is null ? parent.Y + parent.HeaderHeight + ContainerNodeViewModel.Padding : previous.Y + previous.Height + ContainerNodeViewModel.Spacing;
        float dx = x - node.X, dy = y - node.Y;
        node.SetPosition(x, y);
        if (node is ContainerNodeViewModel container)
            container.RepositionChildNodesRecursive(false);
        else
            node.NodeDragService.ShiftChildItems(dx, dy);

        if (node is ContainerNodeViewModel placed)
        {
            foreach (var nested in placed.NestedChildNodes.ToList())
                MoveToSavedPosition(nested);
            FitContainers(placed);
        }

        MoveToSavedPosition(node);
        node.SetMinPosRelativeToParent();
        parent.UpdateSize(true);
    }
}
