using System.Reflection.Emit;
using BR.Logic;

namespace UI.Flowchart.Models;
internal sealed class StepPosition
{
    internal StepPosition(AbstractStep parentStep, int childIndex)
    {
        ParentStep = parentStep;
        ChildIndex = childIndex;
    }

    internal AbstractStep ParentStep { get; }
    internal int ChildIndex { get; }


    /// <summary>
    /// Whether the step at the position, if any, is the parent's last child: index 2 or 3 with three
    /// children; an empty parent always counts as last.
    /// </summary>
    internal bool IsLastInParent => ChildIndex >= ParentStep.Childs.Count - 1;
}
