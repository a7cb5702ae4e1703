/*
 * Builds script trees in code, loads them into a FlowchartViewModel, and then works the node,
 * arrow and connector view models in the same order the flowchart control does. Each test checks
 * both the drawn items and the script the actions edit. LoadAsync registers UI settings in Splat's
 * locator once and then loads the script. Tests attach OnLogicManipulation handlers only after
 * loading, so the recorded events come from the action under test alone. Node, Single and HasArrow
 * find nodes and arrows in Items by the nodes their connectors are attached to. DragEndAsync and
 * DropAsync replay the press, move and release of the controls.
 */
using System.Numerics;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Headless.XUnit;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using BR.Logic.Savers;
using BR.Logic.Steps.Events;
using Splat;
using UI.Flowchart;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Interfaces;

namespace Tests.Flowchart;

/// <summary>
/// The flowchart editor's view models, driven as the flowchart control drives them: a script shown
/// as nodes and arrows, selection, moves, drawn arrows that edit the script, deletes and drops.
/// </summary>
public class FlowchartViewModelTests
{
    [AvaloniaFact]
    public async Task A_script_shows_as_nodes_with_arrows_to_the_next_step_into_containers_and_to_go_to_targets()
    {
        // The top level runs a, the loop, b and a go-to back to a. The loop holds x, y and an If
        // whose true branch sets t and then returns, and whose false branch is empty.
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var y = Add(loop, Set("y"));
        var b = Add(script.Logic, Set("b"));
        // The go-to is built from an activity whose GUID is a's Id, so its target is named by id
        // and not by position.
        Add(script.Logic, StepFactory.Create(new GoToStep { GUID = a.Id }));
        // Although it is added after b, this If goes into the loop, so the loop's steps are x, y
        // and the If in that order.
        var condition = Add(loop, StepFactory.Create(typeof(If)));
        var then = Add(condition, StepFactory.Create(typeof(IfTrue)));
        var t = Add(then, Set("t"));
        Add(then, StepFactory.Create(new ReturnFromContainer()));
        var otherwise = Add(condition, StepFactory.Create(typeof(IfFalse)));
        var flowchart = await LoadAsync(script);

        // A container step must come out as a ContainerNodeViewModel, because only that type has
        // ChildNodes and HeaderHeight.
        var loopNode = Assert.IsType<ContainerNodeViewModel>(flowchart.FindStepNode(loop));
        Assert.Equal([x, y, condition], loopNode.ChildNodes.Select(n => n.Step));
        // Each child lies strictly below the header band and above the bottom edge of the frame.
        Assert.All(loopNode.ChildNodes, n => Assert.True(n.Y > loopNode.Y + loopNode.HeaderHeight && n.Y + n.Height < loopNode.Y + loopNode.Height));
        // Children are stacked above their container, and the container is above zero, so a frame
        // is drawn under the boxes inside it.
        Assert.All(loopNode.ChildNodes, n => Assert.True(n.ZIndex > loopNode.ZIndex && loopNode.ZIndex > 0));
        var start = flowchart.Items.OfType<StartNodeViewModel>().Single();
        Assert.True(HasArrow(flowchart, start, Node(flowchart, a)));
        Assert.True(HasArrow(flowchart, Node(flowchart, a), loopNode));
        // The arrow into a container's first step starts at its internal header connector, not at
        // the plain NodeConnectorViewModel that HasArrow checks by default.
        Assert.True(HasArrow(flowchart, loopNode, Node(flowchart, x), typeof(InternalContainerHeaderConnectorViewModel)));
        Assert.True(HasArrow(flowchart, Node(flowchart, x), Node(flowchart, y)));
        // After its last step, the loop's flow leaves from its plain connector to b, the next
        // top-level step.
        Assert.True(HasArrow(flowchart, loopNode, Node(flowchart, b)));
        // The go-to is no box: the arrow from the step before it leads to its target.
        Assert.True(HasArrow(flowchart, Node(flowchart, b), Node(flowchart, a)));
        // The If is laid out as an ordinary step after y inside the loop.
        Assert.True(HasArrow(flowchart, Node(flowchart, y), Node(flowchart, condition)));
        // An "if" has no header arrow and its branches none between them; a branch leads to its
        // first step, and a return in it leaves the branch and what ends with it: here the group.
        Assert.DoesNotContain(flowchart.Items.OfType<ArrowViewModel>(), arrow => arrow.StartArrowConnector.AttachedNode is { } start
            && (start == Node(flowchart, condition) || start == Node(flowchart, then) || start == Node(flowchart, otherwise)) && arrow.SourceNodeConnector is not InternalContainerHeaderConnectorViewModel);
        // The true branch reaches its first step through its own header connector, as a container
        // does.
        Assert.True(HasArrow(flowchart, Node(flowchart, then), Node(flowchart, t), typeof(InternalContainerHeaderConnectorViewModel)));
        // t's arrow ends at b: the If is the loop's last step, so leaving the branch also leaves
        // the loop.
        Assert.True(HasArrow(flowchart, Node(flowchart, t), Node(flowchart, b)));
        // This picks the arrow into a that does not come from the start node, which is b's arrow
        // standing in for the go-to.
        var routed = flowchart.Items.OfType<ArrowViewModel>().First(arrow => arrow.EndArrowConnector.AttachedNode == Node(flowchart, a) && arrow.StartArrowConnector.AttachedNode != start);
        // The routed path begins and ends exactly on the connector centres, so route points share
        // the connectors' canvas coordinates.
        Assert.Equal(routed.StartArrowConnector.CenterPosOnCanvas, routed.Path.First());
        Assert.Equal(routed.EndArrowConnector.CenterPosOnCanvas, routed.Path.Last());
    }

    [AvaloniaFact]
    public async Task A_click_selects_one_step_ctrl_click_adds_one_and_a_click_on_the_canvas_deselects_all()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        var b = Add(script.Logic, Set("b"));
        var flowchart = await LoadAsync(script);

        // SelectCommand's argument is whether Ctrl is held: false replaces the selection and true
        // adds to it.
        await Node(flowchart, a).SelectCommand.Execute(false).ToTask();
        await Node(flowchart, b).SelectCommand.Execute(true).ToTask();
        // Items lists a's node before b's, so the selected steps come out in script order.
        Assert.Equal([a, b], flowchart.Items.Where(i => i.IsSelected).OfType<NodeViewModel>().Select(n => n.Step));
        // A plain click on a node that is already selected still clears the rest, so only b stays
        // selected.
        await Node(flowchart, b).SelectCommand.Execute(false).ToTask();
        Assert.Equal([b], flowchart.Items.Where(i => i.IsSelected).OfType<NodeViewModel>().Select(n => n.Step));

        await flowchart.DeselectAllCommand.Execute().ToTask();
        Assert.DoesNotContain(flowchart.Items, i => i.IsSelected);
        // SelectStep and DeselectStep take the script step and act on its node.
        flowchart.SelectStep(a);
        Assert.True(Node(flowchart, a).IsSelected);
        flowchart.DeselectStep(a);
        Assert.False(Node(flowchart, a).IsSelected);
    }

    [AvaloniaFact]
    public async Task A_moved_container_takes_its_steps_along_and_the_positions_reach_the_steps_and_the_file()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var flowchart = await LoadAsync(script);
        var drags = new List<FlowchartStepsDragEventArgs>();
        // The handler keeps only drag events and drops any other manipulation, so the Single below
        // proves that exactly one drag is reported.
        script.OnLogicManipulation += (_, e) => drags.AddRange(e is FlowchartStepsDragEventArgs drag ? [drag] : []);
        var loopNode = Node(flowchart, loop);
        var xNode = Node(flowchart, x);
        // The positions are taken before the move, to check the offset afterwards.
        var (loopX, childX, childY) = (loopNode.X, xNode.X, xNode.Y);

        // IsDragging is set around SetPosition as the node control does, and the results are
        // checked only after it is cleared.
        loopNode.IsDragging = true;
        loopNode.SetPosition(loopNode.X + 40, loopNode.Y + 10);
        loopNode.IsDragging = false;

        // The child moves by the same (40, 10) as its container.
        Assert.Equal((childX + 40, childY + 10), (xNode.X, xNode.Y));
        // The step's stored position follows its node. X is checked against the old X plus 40, and
        // Y against the node's current Y.
        Assert.Equal(new Vector2(loopX + 40, loopNode.Y), loop.PositionOnFlowchart);
        Assert.Equal(new Vector2(xNode.X, xNode.Y), x.PositionOnFlowchart);
        // The single drag has one entry, for the container. The child's new position rides in that
        // entry's ChildStepsNewPositionMap, keyed by the child's Id.
        var moved = Assert.Single(Assert.Single(drags).StepsData);
        Assert.Same(loop, moved.Step);
        Assert.Equal(new Vector2(xNode.X, xNode.Y), moved.ChildStepsNewPositionMap![x.Id]);

        // Writing the loop to text and reading it back with keepIds keeps the positions of both
        // the container and its child.
        var copy = FileSaver.ReadStepsText(FileSaver.WriteStepsText([loop]), keepIds: true).Single();
        Assert.Equal(loop.PositionOnFlowchart, copy.PositionOnFlowchart);
        Assert.Equal(x.PositionOnFlowchart, copy.Childs.Single().PositionOnFlowchart);
        // A fresh load of the same script puts x at its moved X, so loading uses stored positions.
        var reloaded = await LoadAsync(script);
        Assert.Equal(xNode.X, Node(reloaded, x).X);
    }

    [AvaloniaFact]
    public async Task Dragging_one_of_two_selected_steps_moves_both_inside_their_container_and_reports_both_as_one_drag()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var y = Add(loop, Set("y"));
        var flowchart = await LoadAsync(script);
        var (loopNode, xNode, yNode) = (Node(flowchart, loop), Node(flowchart, x), Node(flowchart, y));
        // x is clicked and y is Ctrl-clicked, so both are selected.
        await xNode.SelectCommand.Execute(false).ToTask();
        await yNode.SelectCommand.Execute(true).ToTask();
        var drags = new List<StepManipulationEventArgs>();
        script.OnLogicManipulation += (_, e) => drags.Add(e);
        var (left, yY) = (xNode.X, yNode.Y);

        // Dragged left past the frame, the boxes stop at its padding; dragged down, the frame grows.
        xNode.IsDragging = true;
        // The move is (-100, +300) on x, and y follows with the same requested offset.
        xNode.SetPosition(xNode.X - 100, xNode.Y + 300);
        xNode.IsDragging = false;

        // y keeps x's old X because the left move is clamped, while its Y takes the full 300.
        Assert.Equal((left, yY + 300), (yNode.X, yNode.Y));
        // After growing, the frame's bottom sits exactly Padding below y's bottom.
        Assert.Equal(yNode.Y + yNode.Height + ContainerNodeViewModel.Padding, loopNode.Y + loopNode.Height);
        // Both selected steps are reported in one drag event, x first and then y.
        Assert.Equal([x, y], Assert.IsType<FlowchartStepsDragEventArgs>(Assert.Single(drags)).StepsData.Select(d => d.Step));
        Assert.Equal(new Vector2(yNode.X, yNode.Y), y.PositionOnFlowchart);
    }

    [AvaloniaFact]
    public async Task An_arrow_drawn_to_another_step_inserts_a_go_to_and_deleting_it_leaves_a_return()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        var b = Add(script.Logic, Set("b"));
        var c = Add(script.Logic, Set("c"));
        var flowchart = await LoadAsync(script);
        var aNode = Node(flowchart, a);
        var cNode = Node(flowchart, c);

        // Starting a connection from a's bottom connector gives a one new output arrow. Its loose
        // end is then dragged onto c.
        await aNode.BottomMiddleNodeConnector!.BeginConnectionCreationCommand.Execute().ToTask();
        var arrow = aNode.OutputConnections.Single().Arrow;
        await DragEndAsync(arrow, cNode);

        // The drawn arrow turns into a GoToStep at index 1, right after a, and targets c by Id. b
        // stays in the script but is no longer reached from a.
        var goTo = Assert.IsType<ExecutableStep>(script.Logic.Childs[1]);
        Assert.Equal(typeof(GoToStep), goTo.ActivityType);
        Assert.Equal(c.Id, goTo.GoToTargetId);
        Assert.Equal([a, goTo, b, c], script.Logic.Childs);
        // The go-to has no box of its own, so a's node gets the arrow straight to c.
        Assert.True(HasArrow(flowchart, aNode, cNode));

        // The Delete key on the selected arrow: the step after a then goes nowhere, so it returns.
        flowchart.IsVisible = true;
        // The arrow selected here is the only one from a to c.
        await Single(flowchart, aNode, cNode).SelectCommand.Execute(false).ToTask();
        await flowchart.DeleteSelectedStepsAndArrowsCommand.Execute().ToTask();

        Assert.DoesNotContain(script.Logic.Childs, s => s is ExecutableStep { ActivityType: var type } && type == typeof(GoToStep));
        // The return takes the go-to's place at index 1.
        Assert.Equal(typeof(ReturnFromContainer), Assert.IsType<ExecutableStep>(script.Logic.Childs[1]).ActivityType);
        // With the return after a, a's arrow ends at the end node.
        Assert.True(HasArrow(flowchart, aNode, flowchart.Items.OfType<EndNodeViewModel>().Single()));
    }

    [AvaloniaFact]
    public async Task An_arrow_from_the_true_connector_of_a_conditional_go_to_sets_its_target()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        // A ConditionalGoTo step gets a ConditionalGoToNodeViewModel, which has a true connector
        // for its jump.
        var conditional = (ExecutableStep)Add(script.Logic, StepFactory.Create(typeof(ConditionalGoTo)));
        Add(script.Logic, Set("b"));
        var flowchart = await LoadAsync(script);
        var node = Assert.IsType<ConditionalGoToNodeViewModel>(Node(flowchart, conditional));

        // The right middle connector starts an arrow whose source is
        // GoToConditionTrueConnectorViewModel. The Single below picks it out from the node's other
        // outputs.
        await node.RightMiddleNodeConnector!.BeginConnectionCreationCommand.Execute().ToTask();
        var arrow = node.OutputConnections.Select(o => o.Arrow).Single(o => o.SourceNodeConnector is GoToConditionTrueConnectorViewModel);
        await DragEndAsync(arrow, Node(flowchart, a));

        // The target is set on the existing step, and no step is inserted, so the count stays at
        // three.
        Assert.Equal(a.Id, conditional.GoToTargetId);
        Assert.Equal(3, script.Logic.Childs.Count);
        Assert.True(HasArrow(flowchart, node, Node(flowchart, a), typeof(GoToConditionTrueConnectorViewModel)));
    }

    [AvaloniaFact]
    public async Task Deleting_a_selected_step_deletes_the_return_steps_just_before_it()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        Add(script.Logic, StepFactory.Create(new ReturnFromContainer()));
        var b = Add(script.Logic, Set("b"));
        var c = Add(script.Logic, Set("c"));
        var flowchart = await LoadAsync(script);
        flowchart.IsVisible = true;

        await Node(flowchart, b).SelectCommand.Execute(false).ToTask();
        await flowchart.DeleteSelectedStepsAndArrowsCommand.Execute().ToTask();

        // Both b and the return in front of it are gone, so a now flows straight to c.
        Assert.Equal([a, c], script.Logic.Childs);
        // The deleted step no longer has a node.
        Assert.Null(flowchart.FindStepNode(b));
        Assert.True(HasArrow(flowchart, Node(flowchart, a), Node(flowchart, c)));
    }

    [AvaloniaFact]
    public async Task A_step_dropped_on_a_container_moves_into_it_unless_the_container_does_not_take_it()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var condition = Add(script.Logic, StepFactory.Create(typeof(If)));
        Add(condition, StepFactory.Create(typeof(IfTrue)));
        var flowchart = await LoadAsync(script);
        foreach (var item in flowchart.Items)
            item.IsDisplayed = true;
        var aNode = Node(flowchart, a);
        var (oldX, oldY) = (aNode.X, aNode.Y);

        // An "if" takes only its branches: dropped on its header, the step goes back.
        var ifNode = Node(flowchart, condition);
        // The drop point is 30 right of and 5 below the If's top-left corner, which is on its
        // header.
        await DropAsync(aNode, ifNode.X + 30, ifNode.Y + 5);
        // The If reports the drop as invalid, so a stays at the top level.
        Assert.False(((ContainerNodeViewModel)ifNode).IsDragOverValid);
        Assert.Same(script.Logic, a.Parent);
        // A refused drop puts the box back exactly where it was before the drag.
        Assert.Equal((oldX, oldY), (aNode.X, aNode.Y));

        // Dropped below x, a container takes it after its steps, with a return before it so x's flow is kept.
        var loopNode = (ContainerNodeViewModel)Node(flowchart, loop);
        // A point 100 below the loop's top lies below x inside the frame.
        await DropAsync(aNode, loopNode.X + 30, loopNode.Y + 100);
        Assert.Same(loop, a.Parent);
        Assert.Equal(x, loop.Childs[0]);
        // The loop now runs x, then the return, then a at index 2.
        Assert.Equal(typeof(ReturnFromContainer), Assert.IsType<ExecutableStep>(loop.Childs[1]).ActivityType);
        Assert.Same(a, loop.Childs[2]);
        // The node is moved into the container on the view-model side too, and its box fits inside
        // the frame.
        Assert.Same(loopNode, aNode.ParentContainerNode);
        Assert.True(aNode.Y + aNode.Height < loopNode.Y + loopNode.Height);
    }

    [AvaloniaFact]
    public async Task A_step_dropped_with_its_middle_between_two_steps_of_a_container_goes_in_between_as_one_change()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var y = Add(loop, Set("y"));
        var c = Add(script.Logic, Set("c"));
        var flowchart = await LoadAsync(script);
        foreach (var item in flowchart.Items)
            item.IsDisplayed = true;
        var events = new List<StepManipulationEventArgs>();
        // Every manipulation is recorded here, so the Single below shows that the whole drop is
        // one event.
        script.OnLogicManipulation += (_, e) => events.Add(e);

        // The box sticks out left of the frame, but its middle is over it, between x and y.
        var (xNode, yNode) = (Node(flowchart, x), Node(flowchart, y));
        // The drop X is 100 left of x, and its Y is halfway between the tops of x and y.
        await DropAsync(Node(flowchart, c), xNode.X - 100, (xNode.Y + yNode.Y) / 2);

        // c leaves the top level and ends up between x and y.
        Assert.Equal([x, c, y], loop.Childs);
        // The drop is one ComplexStepManipulationEventArgs wrapping a single drag, whose only
        // entry has NewLocalIndex 1: the slot between x and y.
        var drop = Assert.IsType<ComplexStepManipulationEventArgs>(Assert.Single(events));
        Assert.Equal(1, Assert.IsType<FlowchartStepsDragEventArgs>(Assert.Single(drop.Manipulations)).StepsData.Single().NewLocalIndex);
    }

    [AvaloniaFact]
    public async Task Align_lays_a_messed_up_layout_out_again_in_collapsed_containers_too_and_saves_it_as_one_drag()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var inner = Add(loop, StepFactory.Create(typeof(Container)));
        var x = Add(inner, Set("x"));
        var b = Add(script.Logic, Set("b"));
        // Loading the untouched script gives the reference layout. expected holds the X, Y and
        // Height of the loop, inner and x.
        var aligned = await LoadAsync(script);
        var expected = new[] { loop, inner, x }.Select(s => (Node(aligned, s).X, Node(aligned, s).Y, Node(aligned, s).Height)).ToList();
        // The first view model drops the script before the positions are changed, so only the
        // second load sees the mess.
        aligned.UnloadScript();
        // The loop and b are moved away from their laid-out spots, to (300, 500) and (40, 20).
        loop.SetFlowchartStepPosition(new Vector2(300, 500), false);
        b.SetFlowchartStepPosition(new Vector2(40, 20), false);
        var flowchart = await LoadAsync(script);
        var loopNode = (ContainerNodeViewModel)Node(flowchart, loop);
        // The loop is collapsed before aligning, so its nested steps are laid out while they are
        // hidden.
        loopNode.IsExpanded = false;
        var drags = new List<StepManipulationEventArgs>();
        script.OnLogicManipulation += (_, e) => drags.Add(e);

        await flowchart.AlignStepsCommand.Execute().ToTask();
        loopNode.IsExpanded = true;

        // After the loop is expanded again, every position and height matches the reference.
        Assert.Equal(expected, new[] { loop, inner, x }.Select(s => (Node(flowchart, s).X, Node(flowchart, s).Y, Node(flowchart, s).Height)));
        Assert.Equal(new Vector2(Node(flowchart, x).X, Node(flowchart, x).Y), x.PositionOnFlowchart);
        // b's entry in the one drag event carries OldPosition (40, 20), the value it had before
        // Align, so the whole alignment is reported as a single drag.
        Assert.Equal(new Vector2(40, 20), Assert.IsType<FlowchartStepsDragEventArgs>(Assert.Single(drags)).StepsData.Single(d => d.Step == b).OldPosition);
    }

    [AvaloniaFact]
    public async Task A_resized_box_keeps_to_its_limits_its_size_reaches_the_step_and_follows_the_step()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var flowchart = await LoadAsync(script);
        var events = new List<StepManipulationEventArgs>();
        script.OnLogicManipulation += (_, e) => events.Add(e);
        var xNode = Assert.IsType<SingleNodeViewModel>(Node(flowchart, x));

        xNode.IsResizing = true;
        // The resize asks for 1500 wide and 20 high.
        xNode.SetBounds(xNode.X, xNode.Y, 1500, 20);
        xNode.IsResizing = false;

        // A request of 1500 by 20 ends at 1000 by 50.
        Assert.Equal((1000f, 50f), (xNode.Width, xNode.Height));
        // The step stores the clamped size, not the size that was asked for.
        Assert.Equal(((float?)1000, (float?)50), (x.WidthOnFlowchart, x.HeightOnFlowchart));
        Assert.IsType<FlowchartStepResizeEventArgs>(Assert.Single(events));
        // The container grows so that its right edge sits Padding past x's new right edge.
        Assert.Equal(xNode.X + 1000 + ContainerNodeViewModel.Padding, Node(flowchart, loop).X + Node(flowchart, loop).Width);
        // An undo sets the step's size back.
        x.SetFlowchartStepSize(300, 90, false);
        // The node follows the step's size.
        Assert.Equal((300f, 90f), (xNode.Width, xNode.Height));
    }

    [AvaloniaFact]
    public async Task A_collapsed_container_hides_its_steps_shrinks_to_its_header_and_tells_of_a_breakpoint_inside()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var flowchart = await LoadAsync(script);
        var loopNode = (ContainerNodeViewModel)Node(flowchart, loop);
        var height = loopNode.Height;
        var changed = new List<string?>();
        // Property names are recorded so the breakpoint notice can be checked.
        loopNode.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        loopNode.IsExpanded = false;
        // Collapsed, the container is only as tall as its header.
        Assert.Equal(loopNode.HeaderHeight, loopNode.Height);
        // Neither x's node nor any arrow into it is offered for display while it is collapsed.
        Assert.DoesNotContain(flowchart.ItemsToDisplayProvider.GetAllDataObjects(), o => o == Node(flowchart, x)
            || (o is ArrowViewModel arrow && arrow.EndArrowConnector.AttachedNode == Node(flowchart, x)));
        x.HaveBreakPoint = true;
        // Setting a breakpoint on a hidden child raises a change on the container, so a collapsed
        // frame can show that a breakpoint is inside.
        Assert.Contains(nameof(NodeViewModel.IsAnyNestedChildHasBreakpoint), changed);
        Assert.True(loopNode.IsAnyNestedChildHasBreakpoint);

        loopNode.IsExpanded = true;
        // Expanding restores the height the container had before it was collapsed.
        Assert.Equal(height, loopNode.Height);
        Assert.Contains(Node(flowchart, x), flowchart.ItemsToDisplayProvider.GetAllDataObjects());
    }

    [AvaloniaFact]
    public async Task The_arrow_from_a_container_header_moved_to_its_second_step_puts_a_go_to_first_in_it()
    {
        var script = new Script();
        var loop = Add(script.Logic, StepFactory.Create(typeof(Container)));
        var x = Add(loop, Set("x"));
        var y = Add(loop, Set("y"));
        var flowchart = await LoadAsync(script);
        var loopNode = Node(flowchart, loop);

        // The end of the header arrow, which points from the loop to x, is dragged onto y.
        await DragEndAsync(Single(flowchart, loopNode, Node(flowchart, x)), Node(flowchart, y));

        // A GoToStep aimed at y is placed first in the loop, at index 0, and x stays after it.
        var goTo = Assert.IsType<ExecutableStep>(loop.Childs[0]);
        Assert.Equal((typeof(GoToStep), y.Id), (goTo.ActivityType, goTo.GoToTargetId));
        Assert.Equal([goTo, x, y], loop.Childs);
        // The header arrow now goes to y, because the go-to has no box.
        Assert.True(HasArrow(flowchart, loopNode, Node(flowchart, y), typeof(InternalContainerHeaderConnectorViewModel)));
    }

    [AvaloniaFact]
    public async Task Deleting_the_go_to_arrow_of_a_last_step_deletes_the_go_to()
    {
        var script = new Script();
        var a = Add(script.Logic, Set("a"));
        var b = Add(script.Logic, Set("b"));
        // The go-to is the script's last step and leads back to a.
        Add(script.Logic, StepFactory.Create(new GoToStep { GUID = a.Id }));
        var flowchart = await LoadAsync(script);

        // The arrow from b to a stands in for the go-to.
        await Single(flowchart, Node(flowchart, b), Node(flowchart, a)).SelectCommand.Execute(false).ToTask();
        await flowchart.DeleteSelectedStepsAndArrowsCommand.Execute().ToTask();

        // The go-to is removed and no return is added, because b is the last step.
        Assert.Equal([a, b], script.Logic.Childs);
        // With no go-to after it, b's arrow falls through to the end node.
        Assert.True(HasArrow(flowchart, Node(flowchart, b), flowchart.Items.OfType<EndNodeViewModel>().Single()));
    }

    private static async Task<FlowchartViewModel> LoadAsync(Script script)
    {
        // The settings are registered only if none are, so later loads reuse the first
        // registration.
        if (Locator.Current.GetService<IUiSettings>() is null)
            Locator.CurrentMutable.RegisterConstant<IUiSettings>(new Settings());

        var flowchart = new FlowchartViewModel();
        await flowchart.LoadScriptAsync(script);
        return flowchart;
    }

    /// <summary>What the arrow end control does: press, move over the node, release.</summary>
    private static async Task DragEndAsync(ArrowViewModel arrow, NodeViewModel target)
    {
        var end = arrow.EndArrowConnector;
        end.IsDragging = true;
        // The end is moved to the target's centre, the point the node's hit test would see on
        // release.
        await end.MoveOnDragCommand.Execute(new Vector2(target.X + (target.Width / 2), target.Y + (target.Height / 2))).ToTask();
        end.IsDragging = false;
    }

    /// <summary>What the node control does for a drag with Ctrl held: drag over containers, then drop.</summary>
    private static async Task DropAsync(NodeViewModel node, float x, float y)
    {
        // Both drag flags are set before the move and the drop, and are cleared only afterwards.
        node.IsDragging = true;
        node.IsDraggingOverContainer = true;
        node.SetPosition(x, y);
        // The drop gets the same point that SetPosition received.
        await node.DropCommand.Execute(new Vector2(x, y)).ToTask();
        node.IsDragging = false;
        node.IsDraggingOverContainer = false;
    }

    private static AbstractStep Add(AbstractStep parent, AbstractStep step)
    {
        // Every setup passes false as the second argument. The step is returned so that setups can
        // nest further Add calls on it.
        parent.Add(step, false);
        return step;
    }

    /// <summary>
    /// Only the variable name differs, so the steps can be told apart in assertions.
    /// </summary>
    private static PropertySet Set(string variable) => new() { VariableName = variable, Expression = "1" };

    /// <summary>
    /// A step without a node gives null here, which fails on first use. Tests that expect no node
    /// call FindStepNode directly.
    /// </summary>
    private static NodeViewModel Node(FlowchartViewModel flowchart, AbstractStep step) => flowchart.FindStepNode(step)!;

    /// <summary>
    /// Single throws unless exactly one arrow joins the two nodes.
    /// </summary>
    private static ArrowViewModel Single(FlowchartViewModel flowchart, NodeViewModel from, NodeViewModel to)
        => flowchart.Items.OfType<ArrowViewModel>().Single(a => a.StartArrowConnector.AttachedNode == from && a.EndArrowConnector.AttachedNode == to);

    /// <summary>
    /// The connector type is compared by exact GetType. Without connectorType, header and
    /// true-connector arrows never match.
    /// </summary>
    private static bool HasArrow(FlowchartViewModel flowchart, NodeViewModel from, NodeViewModel to, Type? connectorType = null)
        => flowchart.Items.OfType<ArrowViewModel>().Any(a => a.StartArrowConnector.AttachedNode == from && a.EndArrowConnector.AttachedNode == to
                                                             && a.SourceNodeConnector.GetType() == (connectorType ?? typeof(NodeConnectorViewModel)));

    /// <summary>
    /// This is the smallest IUiSettings the flowchart needs: scale 1 and default FlowchartSettings.
    /// </summary>
    private sealed class Settings : IUiSettings
    {
        public double ScriptDocumentScale { get; set; } = 1;

        public FlowchartSettings FlowchartSettings { get; set; } = new();
    }
}
