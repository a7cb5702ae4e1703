/*
 * Measures a tree item's header by the desired size of its PART_Header template part. Falls back
 * to the whole item's size, or to zero size for null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using System.Linq;

namespace Studio;

internal static class TreeViewItemExtensions
{
	internal static Size GetHeaderSize(this TreeViewItem? item)
	{
		if (item == null)
			return default;

		if (item.GetVisualDescendants().OfType<Control>().FirstOrDefault(x => x.Name == "PART_Header") is { } childItem)
			return childItem.DesiredSize;

		return item.DesiredSize;
	}
}
