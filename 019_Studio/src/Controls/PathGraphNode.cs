/*
 * Gives the path-graph connector its own reposition behavior, built with zero minimum offsets,
 * dragging off on both axes and not attached, then adds it to the control's behavior collection.
 */
namespace Studio.Controls;

using Avalonia;
using Avalonia.Xaml.Interactivity;

using Studio.Behaviors;

using UI.Flowchart.ViewModels;

public sealed class PathGraphNode : Connector<PathGraphNodeViewModel>
{
	private readonly RepositionBehavior _repositionBehavior;

	public PathGraphNode()
	{
		_repositionBehavior = new RepositionBehavior
		{
			MinXOffset = 0,
			MinYOffset = 0,
			AllowDragOnXAxis = false,
			AllowDragOnYAxis = false,
			IsAttached = false
		};
		Interaction.GetBehaviors(this).Add(_repositionBehavior);
	}

	public override RepositionBehavior RepositionBehavior => _repositionBehavior;
}
