using BR.Logic;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes
{
    /// <summary>
    /// A ViewModel class for nodes that represent end steps.
    /// </summary>
    public sealed class EndNodeViewModel : SingleNodeViewModel
    {
        /// <summary>
        /// This class adds nothing to SingleNodeViewModel, so every connector and arrow comes from
        /// the base defaults.
        /// </summary>
        public EndNodeViewModel(ContainerNodeViewModel parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
            : base(parentContainerNode, step, flowchart)
        {
        }
    }
}
