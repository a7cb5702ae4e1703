/*
 * Shows a routing graph node as a connector on the flowchart canvas, taking its position and
 * outgoing-edge count from it. Reset resyncs the view model and reports the old and new bounds.
 */
using System.Numerics;
using ReactiveUI.SourceGenerators;
using UI.Flowchart.Routing;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors;

namespace UI.Flowchart.ViewModels
{
    public sealed partial class PathGraphNodeViewModel : ConnectorViewModel
    {
        [Reactive]
        public partial int ConnectionsCount { get; set; }

        internal PathGraphNodeViewModel(Node pathGraphNode, FlowchartViewModel flowchart)
            : base(flowchart)
        {
            Reset(pathGraphNode);
            ZIndex = 100;
        }

        internal void Reset(Node pathGraphNode)
        {
            // Captured before the position moves, so the raised event can carry both rectangles.
            RectangleBounds originalBoundsRect = GetBounds();

            CenterPosOnCanvas = new Vector2(pathGraphNode.Position.X, pathGraphNode.Position.Y);
            ConnectionsCount = pathGraphNode.Outgoing.Count;

            RectangleBounds boundsRect = GetBounds();

            RaiseBoundsChanged(new BoundsChangedEventArgs(originalBoundsRect, boundsRect));

        }
    }
}
