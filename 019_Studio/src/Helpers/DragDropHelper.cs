using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Studio.DragDrop;
using InputElement = Avalonia.Input.InputElement;

namespace Studio.Helpers;

internal static class DragDropHelper
{
	internal static DropInfo GetDropInfo(InputElement relativeTo, DragEventArgs e)
	{
		return GetDropInfo(relativeTo, e, x => x);
	}

	internal static DropInfo GetDropInfo(InputElement relativeTo, DragEventArgs e, Func<InputElement, Visual> selector)
	{
		var pointerPosition = e.GetPosition(relativeTo);

		// Returns a default DropInfo with a null target when nothing is hit or the selector
		// returns null; callers must check DropTarget.
		if (relativeTo.InputHitTest(pointerPosition) is not InputElement dropTarget)
			return default;

		var positioningReference = selector(dropTarget);
		
		if (positioningReference is null)
			return default;

		var isDirectlyOverElement = pointerPosition.IsDirectlyOverElement(positioningReference, relativeTo);

		Size headerSize;
		if (dropTarget is TreeViewItem treeViewItem)
		{
			headerSize = treeViewItem.GetHeaderSize();
		}
		else
		{
			// Non-tree elements use their whole desired size as the header.
			headerSize = dropTarget?.DesiredSize ?? default;
		}
		
		// In case of nodes with children, we sacrifice the ability to drop between them to allow drop inside them instead.
		// The split between the two drop zones is made 25% vertical distance from the edges.
		// In case of nodes without children, the split is done 50% 50%.
		var verticalPositionOnRef = e.GetPosition(positioningReference).Y;
		var totalHeight = headerSize.Height;
		var highSplit = totalHeight * 0.25;
		var lowSplit = totalHeight * 0.75;

		DropPosition dropPosition;
		// Example: height 40 gives splits at 10 and 30; pointer at Y=5 on any node yields
		// Up, at Y=20 Up plus Inside.
		if (verticalPositionOnRef <= totalHeight / 2)
		{
			dropPosition = DropPosition.Up;
		}
		else
		{
			dropPosition = DropPosition.Down;
		}

		// The middle half of the header always adds Inside, so Position can combine Inside with Up
		// or Down.
		if (verticalPositionOnRef > highSplit && verticalPositionOnRef < lowSplit)
		{
			dropPosition |= DropPosition.Inside;
		}

		return new DropInfo(dropTarget, dropPosition, isDirectlyOverElement);
	}
}

internal readonly struct DropInfo
{
	internal DropInfo(IInputElement? dropTarget, DropPosition position, bool isDirectlyOver)
	{
		DropTarget = dropTarget;
		Position = position;
		IsDirectlyOver = isDirectlyOver;
	}

	public IInputElement? DropTarget { get; }
	public DropPosition Position { get; }
	public bool IsDirectlyOver { get; }
}
