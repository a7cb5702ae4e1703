/*
 * Carries the steps being dragged, copied into an immutable array, along with the drag's source
 * and an optional flowchart drop position that is set after construction. Passing null for the
 * steps throws.
 */
using BR.Logic;
using System;
using System.Collections.Immutable;
using System.Numerics;
using UI.Flowchart.ViewModels;

namespace UI.DragDrop;

public class StepDragData
{
    public StepDragData(System.Collections.Generic.IEnumerable<AbstractStep> steps, object source)
    {
        if (steps is null) throw new ArgumentNullException(nameof(steps));
        Steps = steps.ToImmutableArray();
        Source = source;
    }

    public ImmutableArray<AbstractStep> Steps { get; }
    public object Source { get; }
    public Vector2? DropPositionOnFlowchart { get; set;  }
}
