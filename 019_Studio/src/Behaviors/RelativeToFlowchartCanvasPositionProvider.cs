using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Layout;
using Studio.Controls;

namespace Studio.Behaviors
{
    /// <summary>
    /// Maps a mouse position in main-window space into the flowchart canvas's zoomed block space.
    /// </summary>
    internal sealed class RelativeToFlowchartCanvasPositionProvider : TargetPositionProvider
    {
        private readonly Flowchart _flowchart;

        //This is the flowchart position relative to parent window (main window).
        private Point _flowchartMainWindowPos;

        internal RelativeToFlowchartCanvasPositionProvider(Flowchart flowchart)
        {
            _flowchart = flowchart;

            //Get flowchart pos relative to main window and cache
            _flowchart.PointerEntered += HandleFlowchartMouseEnter;
        }

        internal override Point GetTargetPosition(Point parentWindowMousePosition)
        {
            if (_flowchart.ScrollDragZoomPanel?.ScrollViewer is null)
            {
                // Without a scroll viewer there is no space to map into, so (0,0) is returned.
                return default;
            }

            // The pointer may have been over the flowchart before this provider was made, so it
            // never entered it, and panels may have moved it since; its place is taken afresh.
            UpdateFlowchartMainWindowPosition();

            //  ________________________________________________________________________________________Studio
            // | |         *Flowchart                         <==Mouse pos              X----FlowchartCanvas(Main)|
            //
            //IMPORTANT NOTES:
            //These are negative values generally, the more the canvas moves away from you or drops.
            var contentXOffset = _flowchart.ScrollDragZoomPanel.ContentXOffset;
            var contentYOffset = _flowchart.ScrollDragZoomPanel.ContentYOffset;

            // These can be positive or negative depending on the scroll
            var sv = _flowchart.ScrollDragZoomPanel.ScrollViewer;
            var scrollViewerX = sv.Offset.X;
            var scrollViewerY = sv.Offset.Y;
            var zoomLevel = _flowchart.ScrollDragZoomPanel.ZoomLevel;

            //Calculate mouse position in flowchart space. Note that can also go negative if the mouse is
            //dragged outside the parent window...
            double mouseX = ((parentWindowMousePosition.X - _flowchartMainWindowPos.X) - contentXOffset) + scrollViewerX;

            //The vertical direction has a bunch of async offsets being applied (sometimes large values between
            //-600 to 600) as the scrollviewer magically expands and changes.
            double mouseY = ((parentWindowMousePosition.Y - _flowchartMainWindowPos.Y) - contentYOffset) + scrollViewerY;

            //Adjust value to account for mouse being in the coordinate space of blocks that are zoomed.
            var xBlockCoordinateSpace = mouseX * (1 / zoomLevel);
            var yBlockCoordinateSpace = mouseY * (1 / zoomLevel);

            return new Point(xBlockCoordinateSpace, yBlockCoordinateSpace);
        }

        private void HandleFlowchartMouseEnter(object? sender, PointerEventArgs e) => UpdateFlowchartMainWindowPosition();

        private void UpdateFlowchartMainWindowPosition()
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime c
                && c.MainWindow is { } mainWindow)
            {
                // Falls back to (0,0) when the panel is missing or has no transform to the main
                // window.
                _flowchartMainWindowPos = _flowchart.ScrollDragZoomPanel?.TransformToVisual(mainWindow)?.Transform(new Point(0, 0)) ?? default;
            }
        }
    }
}
