/*
 * Shows a script document as a flowchart in a headless window and drives it with mouse, keyboard,
 * drag and drop events. Each test then checks both the flowchart's controls and the script's
 * steps. ShowAsync does once what the Studio's start-up and App.axaml would do, sets the flowchart
 * variant only while the view is built, and returns only after every displayed node is realized.
 * Shown and NodeOf find the drawn controls through the view models they carry. The dragging tests
 * need DesktopFrames to install a desktop lifetime before the window is shown, and they pace their
 * input with FrameAsync so frame-driven moves and canvas shifts run between events.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BR.Core.Base;
using BR.Logic;
using Splat;
using Studio.Controls;
using Studio.Core;
using Studio.Data.Converters;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen;
using UI.Flowchart.ViewModels;
using UI.Flowchart.ViewModels.StepNodes;
using UI.Interfaces;
using static Tests.Runner.RunnerHost;

namespace Tests.Studio;

/// <summary>A script document shown as a flowchart, as the Studio shows it when its setting asks for the flowchart.</summary>
[Collection("Studio settings")]
public class StudioFlowchartTests
{
    /// <summary>
    /// A set step with the expression "1", whose caption reads e.g. "a = 1".
    /// </summary>
    private static PropertySet Set(string variable) => new() { VariableName = variable, Expression = "1" };

    /// <summary>The document's view in a window, with the flowchart variant set as the Settings screen sets it, and the App's flowchart styles.</summary>
    private static async Task<(Window Window, global::Studio.Controls.Flowchart Flowchart, ScriptDocumentViewModel Document)> ShowAsync(Script script)
    {
        // As the Studio's start-up registers the platform options the document's view reads and the settings it and the
        // flowchart's view models read, and its App.axaml the converters the document's
        // templates take and the flowchart's styles.
        if (Locator.Current.GetService<IStudioPlatformOptions>() is null)
        {
            // Each registration is guarded, so repeated calls in the same process register only
            // once.
            Locator.CurrentMutable.RegisterStudioPlatformOptions();
        }
        if (Locator.Current.GetService<IUiSettings>() is null)
        {
            Locator.CurrentMutable.RegisterConstant<IUiSettings>(ApplicationSettings.Default);
            Locator.CurrentMutable.RegisterConstant<IApplicationSettings>(ApplicationSettings.Default);
        }
        foreach (var (key, converter) in new (string, object)[]
                 {
                     ("SubstractValueConverter", new SubstractValueConverter()), ("CommentHeightConverter", new CommentHeightConverter()),
                     ("BoolToTextConverter", new BoolToTextConverter()),
                 })
        {
            // Assigning through the indexer replaces any earlier converter under the key, so
            // repeating it is harmless.
            Application.Current!.Resources[key] = converter;
        }
        // The style is matched by its source string, so the flowchart styles are added only once.
        if (!Application.Current!.Styles.OfType<StyleInclude>().Any(s => s.Source?.ToString() == "avares://Studio/Styles/Flowchart.axaml"))
        {
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Studio/")) { Source = new Uri("avares://Studio/Styles/Flowchart.axaml") });
        }
        // The setting is kept so the finally block can restore it for the other tests.
        var variant = ApplicationSettings.Default.ScriptViewVariant;
        ApplicationSettings.Default.ScriptViewVariant = ScriptViewVariant.Flowchart;

        // The path names the document only; the script comes from memory, and nothing is read from
        // disk.
        var document = new ScriptDocumentViewModel("main.pix", script);
        var view = new ScriptDocumentView { ViewModel = document };
        var window = new Window { Width = 1000, Height = 900, Content = view };
        // The window becomes the main window only when DesktopFrames has installed a desktop
        // lifetime.
        if (Application.Current.ApplicationLifetime is ClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = window;
        }
        window.Show();
        // Single: the document view must contain exactly one flowchart control.
        var flowchart = window.GetVisualDescendants().OfType<global::Studio.Controls.Flowchart>().Single();
        try
        {
            // Every step's node is shown once the view, activated, switched to the flowchart, the view model has them
            // all and the canvas has realized them.
            await WaitUntilAsync(() => flowchart.ViewModel is { ScriptLoaded: true } viewModel
                && viewModel.Items.OfType<NodeViewModel>().Where(n => n.Display).All(n => n.IsDisplayed));
        }
        finally
        {
            // Restored even when the wait throws, so a failed test leaves the variant as it found
            // it.
            ApplicationSettings.Default.ScriptViewVariant = variant;
        }
        return (window, flowchart, document);
    }

    /// <summary>
    /// All visible flowchart controls: nodes, arrows, connectors and comments.
    /// </summary>
    private static IEnumerable<Control> Shown(Window window) => window.GetVisualDescendants().OfType<Control>().Where(c => c is IFlowchartItem && c.IsVisible);

    /// <summary>The box of the step (the start and end boxes stand for the script's root step).</summary>
    private static Control NodeOf(Window window, AbstractStep step) =>
        Shown(window).Single(c => c is SingleNode or ContainerNode
            && ((IFlowchartItem)c).CurrentViewModel is NodeViewModel node and not StartNodeViewModel and not EndNodeViewModel && node.Step == step);

    [AvaloniaFact]
    public async Task A_script_shows_a_box_for_each_step_a_frame_for_its_container_with_start_end_and_comment_and_arrows_between_them()
    {
        var script = new Script();
        var a = Set("a");
        var comment = new CommentStep { Text = "the sum" };
        // The container step plays the loop; x is added into it after it joins the script.
        var loop = StepFactory.Create(typeof(Container));
        var x = Set("x");
        var b = Set("b");
        var jump = StepFactory.Create(typeof(BR.BaseActivities.ConditionalGoTo));
        // The go-to step's Condition gets the expression "i < 3", which its caption must show as a
        // link.
        jump.GetPropertyValue(nameof(BR.BaseActivities.ConditionalGoTo.Condition)).SetExpression("i < 3", false);
        // The script's top level runs a, comment, loop, b, jump.
        script.Logic.Insert(0, new[] { a, comment, loop, b, jump }, false);
        loop.Add(x, false);

        var (window, flowchart, document) = await ShowAsync(script);
        // A step's caption names its values, each a link; a "set variable" step's assignment is its link, which
        // edits its expression.
        await WaitUntilAsync(() => NodeOf(window, jump).GetVisualDescendants().OfType<FlowchartStepRepresentation>().Any());
        var caption = NodeOf(window, jump).GetVisualDescendants().OfType<FlowchartStepRepresentation>().Single().MainTextBlock!;
        Assert.Contains(caption.Inlines!.OfType<Avalonia.Controls.Documents.Run>(), run => run.Text == "Condition: ");
        Assert.Contains(caption.Inlines!.OfType<Avalonia.Controls.Documents.InlineUIContainer>(), link => link.Child is TextBlock text && text.Classes.Contains("link") && ((Avalonia.Controls.Documents.Run)text.Inlines![0]).Text == "i < 3");
        // The editor handler answers "2" for step a and null for any other step.
        document.EditPropertySetExpression.RegisterHandler(context => context.SetOutput(context.Input == a ? "2" : null));
        var assignment = NodeOf(window, a).GetVisualDescendants().OfType<TextBlock>().Single(t => t.Classes.Contains("link"));
        Assert.Equal("a = 1", assignment.Text);
        // A point 5 pixels into the link text, turned into window coordinates, is clicked there
        // with one render tick between press and release.
        var point = assignment.TranslatePoint(new Point(5, 5), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        window.MouseUp(point, MouseButton.Left);
        await WaitUntilAsync(() => a.Expression == "2");

        Assert.IsType<SingleNode>(NodeOf(window, a));
        Assert.IsType<SingleNode>(NodeOf(window, x));
        Assert.IsType<SingleNode>(NodeOf(window, b));
        Assert.IsType<ContainerNode>(NodeOf(window, loop));
        Assert.Equal("the sum", window.GetVisualDescendants().OfType<CommentNode>().Single().GetVisualDescendants().OfType<TextBox>().Single().Text);
        Assert.Single(Shown(window).OfType<StartNode>());
        // The child's box lies inside its container's frame.
        var loopBox = NodeOf(window, loop).GetTransformedBounds()!.Value.Clip;
        Assert.True(loopBox.Contains(NodeOf(window, x).GetTransformedBounds()!.Value.Clip));

        // An arrow from each step to the next, drawn through its path; the arrows are generated
        // after the nodes, so they are waited for.
        List<FlowchartArrow> arrows = new();
        List<(AbstractStep? From, AbstractStep? To)> pairs = new();
        // Arrows are read until all four expected pairs appear. Each pair is the steps of the
        // nodes its start and end connectors are attached to, or null where a node provides no
        // step.
        await WaitUntilAsync(() =>
        {
            arrows = Shown(window).OfType<FlowchartArrow>().ToList();
            pairs = arrows.Select(arrow => (IFlowchartItem)arrow).Select(item => (ArrowViewModel)item.CurrentViewModel!)
                .Select(arrow => ((arrow.StartArrowConnector.AttachedNode as IStepProvider)?.Step, (arrow.EndArrowConnector.AttachedNode as IStepProvider)?.Step)).ToList();
            return new (AbstractStep?, AbstractStep?)[] { (a, comment), (comment, loop), (loop, x), (loop, b) }.All(pairs.Contains);
        });
        Assert.Contains((a, comment), pairs);
        Assert.Contains((comment, loop), pairs);
        // (loop, x) is the arrow from the container into its first child, and (loop, b) the one
        // from the container to the next step.
        Assert.Contains((loop, x), pairs);
        Assert.Contains((loop, b), pairs);
        // Each arrow's line is drawn through at least two points.
        Assert.All(arrows, arrow => Assert.True(arrow.GetVisualDescendants().OfType<global::Studio.Shapes.Arrow>().Single().Points!.Count >= 2));
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_click_on_a_box_selects_its_step_in_the_document_and_a_click_on_the_canvas_deselects_it()
    {
        var script = new Script();
        var a = Set("a");
        var b = Set("b");
        script.Logic.Insert(0, new AbstractStep[] { a, b }, false);
        var (window, flowchart, document) = await ShowAsync(script);

        var box = NodeOf(window, b);
        // Half the box's width across and 10 pixels below its top, which stays inside the box.
        var centre = box.TranslatePoint(new Point(box.Bounds.Width / 2, 10), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        await WaitUntilAsync(() => document.EditableSteps.Count == 1);
        Assert.Same(b, document.EditableSteps.Single());
        // Selection shows as the ":selected" class on the box.
        Assert.Contains(":selected", box.Classes);

        // The document's selection goes the other way too.
        document.EditableSteps.Clear();
        document.EditableSteps.Add(a);
        await WaitUntilAsync(() => NodeOf(window, a).Classes.Contains(":selected"));
        Assert.DoesNotContain(":selected", box.Classes);

        // The script's frame (the root container) is canvas too.
        var root = Shown(window).OfType<ContainerNode>().Single(c => c.ViewModel!.IsRoot);
        // A point 5 pixels inside the root frame's lower right corner, where no box lies.
        var inFrame = root.TranslatePoint(new Point(root.Bounds.Width - 5, root.Bounds.Height - 5), window)!.Value;
        window.MouseDown(inFrame, MouseButton.Left);
        window.MouseUp(inFrame, MouseButton.Left);
        await WaitUntilAsync(() => document.EditableSteps.Count == 0);
        // The click clears the document's selection and every flowchart item's selection too.
        Assert.DoesNotContain(flowchart.ViewModel!.Items, i => i.IsSelected);

        document.EditableSteps.Add(b);
        // 40 pixels inside the flowchart's lower right corner, below the two boxes.
        var empty = flowchart.TranslatePoint(new Point(flowchart.Bounds.Width - 40, flowchart.Bounds.Height - 40), window)!.Value;
        window.MouseDown(empty, MouseButton.Left);
        window.MouseUp(empty, MouseButton.Left);
        await WaitUntilAsync(() => document.EditableSteps.Count == 0);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Ctrl_and_the_wheel_zoom_the_canvas_in_steps_and_the_running_step_is_highlighted()
    {
        var script = new Script();
        var a = Set("a");
        script.Logic.Add(a, false);
        var (window, flowchart, _) = await ShowAsync(script);
        var panel = flowchart.ScrollDragZoomPanel!;
        var presenter = panel.GetVisualDescendants().OfType<Avalonia.Controls.Presenters.ContentPresenter>().Single(p => p.Name == "PART_ContentPresenter" && p.TemplatedParent == panel);
        var over = panel.TranslatePoint(new Point(100, 100), window)!.Value;

        // Control is held while the wheel turns once, with a delta of (0, 1).
        window.KeyPressQwerty(PhysicalKey.ControlLeft, RawInputModifiers.Control);
        window.MouseWheel(over, new Avalonia.Vector(0, 1), RawInputModifiers.Control);
        window.KeyReleaseQwerty(PhysicalKey.ControlLeft, RawInputModifiers.None);

        // One wheel step zooms from 1 to 1.1.
        Assert.Equal(1.1, panel.ZoomLevel, 3);
        // The zoom reaches the content presenter as the first transform of its render group.
        var scale = Assert.IsType<Avalonia.Media.ScaleTransform>(((Avalonia.Media.TransformGroup)presenter.RenderTransform!).Children[0]);
        Assert.Equal(1.1, scale.ScaleX, 3);
        // The view model's zoom level is a float and follows the panel's.
        Assert.Equal(1.1f, flowchart.ViewModel!.ScrollZoomLevel, 3);

        // Setting the running step's id marks its box with ":step-executing".
        flowchart.CurrentExecutingStepId = a.Id;
        Assert.Contains(":step-executing", NodeOf(window, a).Classes);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_double_click_toggles_a_steps_breakpoint_or_edits_a_comment_and_the_run_button_runs_from_the_step()
    {
        var script = new Script();
        var a = Set("a");
        var comment = new CommentStep { Text = "sum" };
        script.Logic.Insert(0, new AbstractStep[] { a, comment }, false);
        var (window, flowchart, document) = await ShowAsync(script);
        AbstractStep? startedBy = null;
        // The command is replaced so the test can see which step the run button passes.
        flowchart.StartByStepCommand = ReactiveUI.ReactiveCommand.Create<AbstractStep>(step => startedBy = step);

        var box = NodeOf(window, a);
        var point = box.TranslatePoint(new Point(box.Bounds.Width / 2, 10), window)!.Value;
        // The first click selects the step; once the selection arrives, a second click at the same
        // point follows.
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        await WaitUntilAsync(() => document.EditableSteps.Count == 1);
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Assert.True(a.HaveBreakPoint);

        // Click is raised directly on the box's debug button, which passes the box's step to
        // StartByStepCommand.
        var run = box.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "PART_DebugButton");
        run.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        Assert.Same(a, startedBy);

        // The comment's text box takes the focus and the typed text goes to the comment step.
        var note = window.GetVisualDescendants().OfType<CommentNode>().Single();
        point = note.TranslatePoint(new Point(note.Bounds.Width / 2, 10), window)!.Value;
        // Two clicks in a row on the comment's node put the focus in its text box.
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Assert.True(note.GetVisualDescendants().OfType<TextBox>().Single().IsFocused);
        // Ctrl+End puts the caret after "sum", so the typed text makes "sum total".
        window.KeyPressQwerty(PhysicalKey.End, RawInputModifiers.Control);
        window.KeyTextInput(" total");
        await WaitUntilAsync(() => comment.Text == "sum total");
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_step_or_activity_dropped_on_the_flowchart_goes_into_the_frame_under_the_pointer_before_the_box_below_it()
    {
        var script = new Script();
        var a = Set("a");
        var loop = StepFactory.Create(typeof(Container));
        var x = Set("x");
        script.Logic.Insert(0, new[] { a, loop }, false);
        loop.Add(x, false);
        var (window, flowchart, document) = await ShowAsync(script);
        var view = window.GetVisualDescendants().OfType<ScriptDocumentView>().Single();

        // Raises a drop on the document view with the dragged object in the step format. The point
        // is centred across the control over which it is dropped, y pixels from its top; a
        // negative y lies above it.
        void Drop(object dragged, Control over, double y)
        {
            var data = new DataObject();
            data.Set(ScriptDocumentView.StepDragFormat, dragged);
            var point = over.TranslatePoint(new Point(over.Bounds.Width / 2, y), view)!.Value;
            view.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, view, point, KeyModifiers.None));
        }

        // Below the loop's only box, inside its frame: the activity's step ends the loop.
        var loopBox = NodeOf(window, loop);
        // The If activity becomes an executable step and the loop's second child.
        Drop(new global::Studio.ViewModels.DragDrop.ActivityInfoDragData(typeof(If)), loopBox, loopBox.Bounds.Height - 10);
        Assert.Equal(2, loop.Childs.Count);
        Assert.Equal(typeof(If), ((ExecutableStep)loop.Childs[1]).ActivityType);
        // Its box stands where it was dropped, under the loop's first box.
        await WaitUntilAsync(() => flowchart.ViewModel!.FindStepNode(loop.Childs[1]) is { } node && node.Y == loop.Childs[1].PositionOnFlowchart?.Y);
        // It is placed more than 50 pixels below x's node.
        Assert.True(loop.Childs[1].PositionOnFlowchart!.Value.Y > flowchart.ViewModel!.FindStepNode(x)!.Y + 50);

        // Above the first box, on the script's frame: the dragged step moves before it.
        var aBox = NodeOf(window, a);
        // 15 pixels above a's box: the dragged x leaves the loop and goes first in the script.
        Drop(new UI.DragDrop.StepDragData(new[] { x }, document), aBox, -15);
        Assert.Equal(new AbstractStep[] { x, a, loop }, script.Logic.Childs);
        window.Close();
    }

    /// <summary>
    /// The Studio's desktop lifetime, whose main window's frames move a dragged box or arrow end and shift the canvas. The
    /// headless application has none and takes none once set up, so it goes into its field.
    /// </summary>
    private static IDisposable DesktopFrames()
    {
        // The lifetime is set through the application's private field by reflection.
        var field = typeof(Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        // OnExplicitShutdown keeps the application running when a test's window closes.
        var desktop = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        field.SetValue(Application.Current, desktop);
        // Disposing clears the field again and disposes the lifetime, so later tests find no
        // lifetime set.
        return System.Reactive.Disposables.Disposable.Create(() =>
        {
            field.SetValue(Application.Current, null);
            desktop.Dispose();
        });
    }

    private static async Task FrameAsync()
    {
        // 20 ms of real time, one render tick, then the dispatcher's queued jobs: one frame's
        // worth of work.
        await Task.Delay(20);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>A left-button drag through the window, a frame after each move.</summary>
    private static async Task DragAsync(Window window, Point from, Point to)
    {
        // A frame before the press lets earlier input settle.
        await FrameAsync();
        window.MouseDown(from, MouseButton.Left);
        // Four equal moves, e.g. from (100, 100) to (160, 140): (115, 110), (130, 120), (145,
        // 130), (160, 140).
        for (var i = 1; i <= 4; i++)
        {
            window.MouseMove(from + (to - from) * i / 4, RawInputModifiers.LeftMouseButton);
            await FrameAsync();
        }
        window.MouseUp(to, MouseButton.Left);
        await FrameAsync();
    }

    [AvaloniaFact]
    public async Task A_box_dragged_moves_and_its_corner_dragged_resizes_it_and_the_step_keeps_both()
    {
        using var frames = DesktopFrames();
        var script = new Script();
        var a = Set("a");
        script.Logic.Add(a, false);
        var (window, flowchart, _) = await ShowAsync(script);
        // A window so small that the box's drag stays clear of the edges that shift the canvas.
        (window.Width, window.Height) = (500, 400);
        Dispatcher.UIThread.RunJobs();
        var box = NodeOf(window, a);
        var node = flowchart.ViewModel!.FindStepNode(a)!;
        // The node's geometry before the drags, to compare the stored values against.
        var (x, y, width, height) = (node.X, node.Y, node.Width, node.Height);

        var grip = box.TranslatePoint(new Point(box.Bounds.Width / 2, 10), window)!.Value;
        await DragAsync(window, grip, grip + new Point(60, 40));
        // A drag by (60, 40) at zoom 1 moves the stored position by the same amount.
        Assert.Equal(new System.Numerics.Vector2(x + 60, y + 40), a.PositionOnFlowchart);

        // The box's lower right corner, one pixel inside it, where dragging resizes the box.
        var corner = box.TranslatePoint(new Point(box.Bounds.Width - 1, box.Bounds.Height - 1), window)!.Value;
        await DragAsync(window, corner, corner + new Point(50, 30));
        // The size grows by the drag's distance: 50 wider and 30 taller.
        Assert.Equal(width + 50, a.WidthOnFlowchart);
        Assert.Equal(height + 30, a.HeightOnFlowchart);
        window.Close();
    }

    [AvaloniaFact]
    public async Task A_box_held_at_the_flowcharts_lower_edge_while_dragged_goes_on_down_as_the_canvas_brings_what_lies_below_into_view()
    {
        using var frames = DesktopFrames();
        var script = new Script();
        var a = Set("a");
        script.Logic.Add(a, false);
        var (window, flowchart, _) = await ShowAsync(script);
        // One more frame, so the layout is complete before positions are read.
        await FrameAsync();
        var box = NodeOf(window, a);
        var y = flowchart.ViewModel!.FindStepNode(a)!.Y;
        var panel = flowchart.ScrollDragZoomPanel!;
        var grip = box.TranslatePoint(new Point(box.Bounds.Width / 2, 10), window)!.Value;
        // Centred across the panel, 30 pixels above its bottom.
        var edge = panel.TranslatePoint(new Point(panel.Bounds.Width / 2, panel.Bounds.Height - 30), window)!.Value;

        window.MouseDown(grip, MouseButton.Left);
        // Moves 1 to 4 bring the pointer to the edge (i / 4.0 reaches 1 at i = 4); moves 5 to 10
        // hold it there, one frame each.
        for (var i = 1; i <= 10; i++)
        {
            window.MouseMove(grip + (edge - grip) * Math.Min(1, i / 4.0), RawInputModifiers.LeftMouseButton);
            await FrameAsync();
        }
        window.MouseUp(edge, MouseButton.Left);
        await FrameAsync();
        // Below where the pointer let it go on the canvas as it was.
        Assert.True(a.PositionOnFlowchart!.Value.Y > y + (edge.Y - grip.Y) + 20, $"{y} -> {a.PositionOnFlowchart}");
        window.Close();
    }

    [AvaloniaFact]
    public async Task An_arrow_end_dragged_onto_another_box_jumps_there_and_the_canvas_then_stays_as_the_pointer_leaves_it()
    {
        using var frames = DesktopFrames();
        var script = new Script();
        var (a, b, c) = (Set("a"), Set("b"), Set("c"));
        script.Logic.Insert(0, new AbstractStep[] { a, b, c }, false);
        var (window, flowchart, _) = await ShowAsync(script);
        // The end connector of the arrow from a to b.
        var end = Shown(window).OfType<ArrowConnector>().Single(e => e.ViewModel is { IsStart: false } end
            && end.AttachedNode?.Step == b && end.OppositeConnector.AttachedNode?.Step == a);
        var target = NodeOf(window, c);

        // The end's upper half: its box lies over the lower half.
        await DragAsync(window, end.TranslatePoint(new Point(6, 2), window)!.Value, target.TranslatePoint(new Point(target.Bounds.Width / 2, 20), window)!.Value);
        // The script's second step must now hold c's id as its go-to target.
        Assert.Equal(c.Id, Assert.IsType<ExecutableStep>(script.Logic.Childs[1]).GoToTargetId);

        // The pointer leaves the flowchart by its corner.
        var panel = flowchart.ScrollDragZoomPanel!;
        // All three offsets are kept to show the canvas does not move afterwards.
        var offset = (panel.ContentXOffset, panel.ContentYOffset, panel.ScrollViewer.Offset);
        // With no button held, the pointer moves 2 pixels inside the panel's upper left corner,
        // then five frames run.
        window.MouseMove(panel.TranslatePoint(new Point(2, 2), window)!.Value);
        for (var i = 0; i < 5; i++)
        {
            await FrameAsync();
        }
        Assert.Equal(offset, (panel.ContentXOffset, panel.ContentYOffset, panel.ScrollViewer.Offset));
        window.Close();
    }
}
