/*
 * Places a round connector handle by its centre and derives a Size-square box from that centre.
 * Whenever the centre moves, whether set directly or shifted by AddToPosition, it reports the old
 * and new boxes.
 */
using System.Numerics;
using ReactiveUI;
using UI.Flowchart.Models;

namespace UI.Flowchart.ViewModels.Connectors;

/// <summary>
/// A small round handle on the canvas, placed by its centre.
/// </summary>
public abstract class ConnectorViewModel : FlowchartItemViewModel
{
    internal const float Size = 12;

    private Vector2 _centerPosOnCanvas;

    protected ConnectorViewModel(FlowchartViewModel flowchart)
        : base(flowchart)
    {
    }

    public Vector2 CenterPosOnCanvas
    {
        get => _centerPosOnCanvas;
        set
        {
            // Returns early so that an unchanged centre raises no bounds change with two equal
            // boxes.
            if (_centerPosOnCanvas == value)
                return;

            // Must be read before the field changes, or the old and new boxes would match.
            var oldBounds = GetBounds();
            this.RaiseAndSetIfChanged(ref _centerPosOnCanvas, value);
            RaiseBoundsChanged(new BoundsChangedEventArgs(oldBounds, GetBounds()));
        }
    }

    public override void AddToPosition(float dx, float dy) => CenterPosOnCanvas += new Vector2(dx, dy);

    /// <summary>
    /// Centre (100,50) gives a box from (94,44), 12 by 12, moved by the optional offsets.
    /// </summary>
    public override RectangleBounds GetBounds(float xOffset = 0, float yOffset = 0)
        => new(CenterPosOnCanvas.X - (Size / 2) + xOffset, CenterPosOnCanvas.Y - (Size / 2) + yOffset, Size, Size);
}
