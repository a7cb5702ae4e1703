/*
 * Loads the drag and grab cursors from bundled .cur assets on first use. Each is cached in a
 * static field, so later reads return the same Cursor object.
 */
using System;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Studio;

internal static class CustomCursors
{
	private static Cursor? _dragCursor;
	private static Cursor? _grabCursor;

	private static string DragCursorPath => "avares://Studio/Assets/Cursors/Drag.cur";
	private static string GrabCursorPath => "avares://Studio/Assets/Cursors/Grab.cur";

	internal static Cursor DragCursor
	{
		get => _dragCursor ??= new Cursor(new Bitmap(AssetLoader.Open(new Uri(DragCursorPath))), DragCursorHotSpot);
	}

	/// <summary>
	/// The click point sits at pixel (7, 7) of the cursor image.
	/// </summary>
	private static PixelPoint DragCursorHotSpot { get; } = new(7, 7);

	internal static Cursor GrabCursor
	{
		get => _grabCursor ??= new Cursor(new Bitmap(AssetLoader.Open(new Uri(GrabCursorPath))), GrabCursorHotSpot);
	}

	private static PixelPoint GrabCursorHotSpot { get; } = new(7, 7);
}
