/*
 * Arrow generator for single nodes. It adds nothing, so only the base next-sibling arrow rules
 * apply.
 */
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Services.ArrowsGenerators
{
    internal sealed class SingleNodeArrowsGenerator : NodeArrowsGenerator<SingleNodeViewModel>
    {
        internal SingleNodeArrowsGenerator(SingleNodeViewModel node) : base(node) { }
    }
}
