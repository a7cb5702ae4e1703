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
    /// ChildIndex equal to Childs.Count means the position after the last child, e.g. index 3 with
    /// three children; an empty parent always counts as last.
    /// </summary>
    internal bool IsLastInParent => ChildIndex == ParentStep.Childs.Count || ParentStep.Childs.Count == 0;
}
