/*
 * Defines the flowchart node for a conditional go-to step, which has two exits: a plain bottom
 * connector, which is also the default output, and a right-side connector for the true branch.
 * Arrow drawing and script editing for that true branch come from a dedicated generator and
 * modifier, each built with this node.
 */
using System.Collections.Generic;
using BR.Logic;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;
using UI.Flowchart.ViewModels.StepNodes.Containers;
using UI.Flowchart.Services.ArrowsGenerators;
using UI.Flowchart.Services.ScriptModifiers;

namespace UI.Flowchart.ViewModels.StepNodes
{
    /// <summary>
    /// ViewModel class for conditional go-to step nodes.
    /// </summary>
    public sealed class ConditionalGoToNodeViewModel : SingleNodeViewModel
    {
        public ConditionalGoToNodeViewModel(ContainerNodeViewModel parentContainerNode, ExecutableStep step, FlowchartViewModel flowchart)
            : base(parentContainerNode, step, flowchart)
        {
        }

        /// <summary>
        /// Always returns the bottom connector, so the right-side true branch is never the default
        /// output.
        /// </summary>
        internal override NodeConnectorViewModel GetDefaultOutputConnector()
        {
            return BottomMiddleNodeConnector;
        }

        #region Iternal logic ---------------------------------------------------------------------------------------------------------------------

        private protected override INodeArrowsGenerator InitArrowsGenerator()
            => new ConditionalGoToNodeArrowsGenerator(this);

        private protected override void InitConnectors()
        {
            BottomMiddleNodeConnector = new NodeConnectorViewModel(this, _flowchart, NodeSide.Bottom);
            RightMiddleNodeConnector = new GoToConditionTrueConnectorViewModel(this, _flowchart, NodeSide.Right);

            _nodeConnectors.Add(BottomMiddleNodeConnector);
            _nodeConnectors.Add(RightMiddleNodeConnector);
        }

        private protected override void CreateScriptModifiers(List<INodeConnectorScriptModifier> scriptModifiers)
        {
            // Keeps the base modifiers and appends one for the true-branch connector, so the list
            // holds both.
            base.CreateScriptModifiers(scriptModifiers);
            scriptModifiers.Add(new GoToConditionTrueConnectorScriptModifier(this));
        }

        #endregion
    }
}
