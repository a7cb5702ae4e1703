/*
 * Returns the Window at a visual's root, throwing InvalidOperationException when the root is not a
 * Window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace Studio;

internal static class VisualExtensions
{
	internal static Window GetWindow(this Visual visual)
		=> (visual.GetVisualRoot() as Window) ?? throw new InvalidOperationException("Could not find root window.");
}
