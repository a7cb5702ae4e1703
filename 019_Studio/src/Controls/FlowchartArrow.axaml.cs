/*
 * Draws one flowchart connection. The control takes the point path of its ArrowViewModel, drops
 * repeated points and mid-run points that make no turn, and hands the rest to the templated Arrow
 * shape to redraw. It also sets pseudo-classes from the activity type of the step that owns the
 * source connector, so that styles can tell arrows apart. The path is applied whenever the view
 * model is synced and again on every PathRecalculated event, which is subscribed only while the
 * item is realized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using Studio.Shapes;
using UI.Flowchart.ViewModels;

namespace Studio.Controls;

[TemplatePart(ArrowPartName, typeof(Arrow))]
[PseudoClasses(PcActivityTypeLoop)]
[PseudoClasses(PcActivityTypeCondition)]
[PseudoClasses(PcActivityTypeIfTrue)]
[PseudoClasses(PcActivityTypeElseIf)]
[PseudoClasses(PcActivityTypeIfFalse)]
[PseudoClasses(PcActivityTypeSwitch)]
[PseudoClasses(PcActivityTypeCase)]
[PseudoClasses(PcActivityTypeDefaultCase)]
[PseudoClasses(PcGoToConditionTrue)]
[PseudoClasses(PcGoToConditionFalse)]
[PseudoClasses(PcInternalHeaderArrow)]
public sealed class FlowchartArrow : FlowchartItem<ArrowViewModel>
{
    /// <summary>
    /// The control template must give the Arrow part this name; if no part has it, _arrow stays
    /// null and Rebuild draws nothing.
    /// </summary>
    private const string ArrowPartName = "PART_Arrow";
    
    /// <summary>
    /// UpdateStylePseudoClasses sets these. The seven activity-type ones from condition to default
    /// case each compare the same ActivityType to a different type, so at most one of them is on;
    /// the loop class can be on beside any of them.
    /// </summary>
    private const string PcActivityTypeLoop = ":activity-type-loop";
    private const string PcActivityTypeCondition = ":activity-type-condition";
    private const string PcActivityTypeIfTrue = ":activity-type-if-true";
    private const string PcActivityTypeElseIf = ":activity-type-else-if";
    private const string PcActivityTypeIfFalse = ":activity-type-if-false";
    private const string PcActivityTypeSwitch = ":activity-type-switch";
    private const string PcActivityTypeCase = ":activity-type-case";
    private const string PcActivityTypeDefaultCase = ":activity-type-default-case";
    private const string PcGoToConditionTrue = ":go-to-condition-true";
    private const string PcGoToConditionFalse = ":go-to-condition-false";
    private const string PcInternalHeaderArrow = ":internal-header-arrow";
    
    private Arrow? _arrow;
    
    public FlowchartArrow()
    {
    }

    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);
        
        _arrow = e.NameScope.Find<Arrow>(ArrowPartName);
    }
    
    private protected override void OnRealized(ArrowViewModel viewModel)
    {
        // The base call subscribes to view model changes and, once the template exists, syncs the
        // path; PathRecalculated then keeps the path current.
        base.OnRealized(viewModel);

        viewModel.PathRecalculated += HandlePathRecalculated;
    }
    
    private protected override void OnVirtualized(ArrowViewModel viewModel)
    {
        base.OnVirtualized(viewModel);

        // Unsubscribing stops a view model that is no longer shown from redrawing this control.
        viewModel.PathRecalculated -= HandlePathRecalculated;
    }
    
    private protected override void SyncPropertiesWithViewModel(ArrowViewModel viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);
        
        Rebuild(viewModel.Path);
        UpdateStylePseudoClasses(viewModel);
    }
    
    private void HandlePathRecalculated(object? sender, IEnumerable<Vector2> e)
    {
        Rebuild(e);
    }
    
    private void Rebuild(IEnumerable<Vector2> arrowPath)
    {
        // Before the template is applied there is no shape; the path is drawn later, when
        // OnApplyTemplate syncs the view model.
        if (_arrow is null)
        {
            return;
        }
        
        // Distinct keeps the first occurrence of each point, so it drops a point that the path
        // revisits later, not only consecutive repeats.
        var distinctPath = arrowPath.Distinct().ToList();

        // A point in the middle of a straight run is no corner: the shape rounds every inner
        // point, and a corner of zero angle has no arc to round it with.
        for (int i = distinctPath.Count - 2; i > 0; i--)
        {
            // The loop walks from the end so that removing index i shifts only points already
            // checked. Take (0,0),(5,0),(10,0),(10,5): at i=2, (5,0)×(0,5) gives 25, a turn, so
            // the point is kept; at i=1, (5,0) and (5,0) give cross 0 and dot 25, so (5,0) is
            // removed.
            var before = distinctPath[i] - distinctPath[i - 1];
            var after = distinctPath[i + 1] - distinctPath[i];
            // A near-zero cross product means the two segments are parallel, and the positive dot
            // product limits removal to straight runs, so a point where the path doubles back is
            // kept.
            if (MathF.Abs((before.X * after.Y) - (before.Y * after.X)) < 0.001f && Vector2.Dot(before, after) > 0)
            {
                distinctPath.RemoveAt(i);
            }
        }

        // The shape's point list is refilled in place, and Update redraws it only after every
        // point is in.
        _arrow.Points.Clear();

        foreach (var point in distinctPath)
        {
            _arrow.Points.Add(point);
        }

        _arrow.Update();
    }

    private void UpdateStylePseudoClasses(ArrowViewModel viewModel)
    {
        var step = viewModel.SourceNodeConnector.ParentNode.Step;
        
        // If the step is null or not an ExecutableStep, executableStep is null and each
        // ?.ActivityType comparison below is false, so every activity-type class goes off.
        var executableStep = step as ExecutableStep;

        PseudoClasses.Set(PcActivityTypeLoop, step is not null && step.IsLoop);
        
        PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(If));
        PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(IfTrue));
        PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(ElseIf));
        PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(IfFalse));
        PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(Switch));
        PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(Case));
        PseudoClasses.Set(PcActivityTypeDefaultCase, executableStep?.ActivityType == typeof(DefaultCase));
        
        PseudoClasses.Set(PcGoToConditionTrue, executableStep?.ActivityType == typeof(ConditionalGoTo) &&
            viewModel.SourceNodeConnector is GoToConditionTrueConnectorViewModel);
        // Any source connector on a ConditionalGoTo step that is not the true connector counts as
        // the false branch.
        PseudoClasses.Set(PcGoToConditionFalse, executableStep?.ActivityType == typeof(ConditionalGoTo) &&
            viewModel.SourceNodeConnector is not GoToConditionTrueConnectorViewModel);
        
        // This class depends only on the connector's type, not on the step.
        PseudoClasses.Set(PcInternalHeaderArrow,
            viewModel.SourceNodeConnector is UI.Flowchart.ViewModels.Connectors.NodeConnectors.InternalContainerHeaderConnectorViewModel);
    }
}
