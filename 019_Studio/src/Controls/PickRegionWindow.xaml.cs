/*
 * Shows a window over the owner's screen working area in which the user drags out a rectangle.
 * Pointer handlers store begin and end points clamped to the window, redraw a selection outline
 * with four shading rectangles around it, and decide on release whether the drag counts as a
 * selection. OnOpened has to run first, because it sizes the window and sets the scale that
 * TryGetSelectedRegion uses to turn the selection back into device pixels. Escape closes the
 * window with false, and Enter closes it with true once a region is selected.
 */
using System;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

using Images.Core;

namespace Studio.Controls;

public partial class PickRegionWindow : Window
{
	private double _scaleFactor = 1.0;
	private bool _isDragging;
	private bool _isRegionSelected;
	private Rect _workingArea;
	private Point _beginDragPosition;

	public bool CloseUponSelection { get; set; } = true;

	public PickRegionWindow()
	{
		InitializeComponent();
	}

	private Point BeginDragPosition
	{
		get => _beginDragPosition;
		// Clamping to Bounds keeps both drag points inside the window, so the shading rectangles
		// are computed from points on the window.
		set => _beginDragPosition = ClampPointToBounds(value);
	}

	private Point _endDragPosition;
	private Point EndDragPosition
	{
		get => _endDragPosition;
		set => _endDragPosition = ClampPointToBounds(value);
	}

	public bool TryGetSelectedRegion(out PixelRect selectedRegion)
	{
		if (!_isRegionSelected) { selectedRegion = default; return false; }

		// Normalize gives a positive size whichever corner the drag started from. Adding the
		// working-area origin moves the rectangle from window DIPs to screen DIPs, and a DPI of
		// scale times 96 gives pixels. For example, at scale 1.5 with origin (0,0), the rectangle
		// (10,20,100,50) becomes (15,30,150,75).
		Rect normalizedSelection = new Rect(BeginDragPosition, EndDragPosition).Normalize();
		Avalonia.Vector offset = new Avalonia.Vector(_workingArea.X, _workingArea.Y);
		Rect normalizedSelectionWithOffset = normalizedSelection.Translate(offset);

		selectedRegion = PixelRect.FromRectWithDpi(normalizedSelectionWithOffset, _scaleFactor * 96);
		return true;
	}

	public void SetBackgroundImage(Picture? picture)
	{
		if (picture is not null)
		{
			using MemoryStream stream = new MemoryStream();
			picture.Save(stream);
			stream.Seek(0, SeekOrigin.Begin);

			backgroundImage.Source = new Bitmap(stream);
		}
		else
		{
			backgroundImage.Source = null;
		}
	}

	protected override void OnOpened(EventArgs e)
	{
		WindowBase window = Owner ?? this;
		Screen? screen = Screens.ScreenFromWindow(window);

		if (screen is null)
		{
			throw new InvalidOperationException("Could not find a valid screen.");
		}

		PixelRect workingAreaInPixels = screen.WorkingArea;
		_scaleFactor = screen.Scaling;
		// ToRect divides by the scale, so a 2880x1800 pixel area at scale 2 becomes 1440x900 DIPs.
		// Position below stays in pixels, while Width and Height take DIPs.
		_workingArea = workingAreaInPixels.ToRect(_scaleFactor);

		Position = workingAreaInPixels.Position;
		Width = _workingArea.Width;
		Height = _workingArea.Height;

		// Both drag points are still at the origin here, so the bottom shadow covers almost the
		// whole window.
		DrawRectangles();

		base.OnOpened(e);
	}

	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		_isDragging = true;
		BeginDragPosition = e.GetPosition(this);

		SetEndDragPositionAndRedrawSelection(e);
	}

	protected override void OnPointerMoved(PointerEventArgs e)
	{
		if (!_isDragging)
		{
			return;
		}

		SetEndDragPositionAndRedrawSelection(e);
	}

	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		_isDragging = false;
		// Validity is judged before the release position is stored, so it uses the end point from
		// the last press or move.
		_isRegionSelected = IsSelectionValid();

		SetEndDragPositionAndRedrawSelection(e);

		if (_isRegionSelected && CloseUponSelection)
		{
			Close(true);
		}
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		// && binds tighter than ||, so Escape closes with false in any state, while Enter closes
		// with true only once a region is selected.
		if (e.Key == Key.Escape || e.Key == Key.Enter && _isRegionSelected)
		{
			e.Handled = true;
			Close(e.Key == Key.Enter);
		}

		base.OnKeyDown(e);
	}

	private Point ClampPointToBounds(Point point)
	{
		var bounds = Bounds;
		return new Point(
			Math.Clamp(point.X, bounds.X, bounds.Right),
			Math.Clamp(point.Y, bounds.Y, bounds.Bottom));
	}

	/// <summary>
	/// The integer parts of both X and Y must differ. A click or a purely straight drag is
	/// therefore rejected, and so is begin (10.2,5) with end (10.8,40), because both X values
	/// truncate to 10.
	/// </summary>
	private bool IsSelectionValid()
		=> (int)BeginDragPosition.X != (int)EndDragPosition.X && (int)BeginDragPosition.Y != (int)EndDragPosition.Y;

	private void SetEndDragPositionAndRedrawSelection(PointerEventArgs e)
	{
		EndDragPosition = e.GetPosition(this);
		DrawRectangles();
	}

	private void DrawRectangles()
	{
		Point begin = BeginDragPosition;
		Point end = EndDragPosition;

		// The outline grows by one unit on each side. The shadows tile the rest of the window:
		// full-width bands above and below, and side bands at the selection's height. For example,
		// begin (100,50) and end (20,10) give left 19, top 9, width 82 and height 42, so the right
		// band starts at x=101.
		var selectionLeft = Math.Min(begin.X, end.X) - 1;
		var selectionTop = Math.Min(begin.Y, end.Y) - 1;
		var selectionWidth = Math.Abs(end.X - begin.X) + 2;
		var selectionHeight = Math.Abs(end.Y - begin.Y) + 2;

		SetRectangleParams(selectionRectangle, selectionLeft, selectionTop, selectionWidth, selectionHeight);
		SetRectangleParams(topShadowRectangle, 0, 0, Width, selectionTop);
		SetRectangleParams(leftShadowRectangle, 0, selectionTop, selectionLeft, selectionHeight);
		SetRectangleParams(rightShadowRectangle, selectionLeft + selectionWidth, selectionTop, Width - (selectionLeft + selectionWidth), selectionHeight);
		SetRectangleParams(bottomShadowRectangle, 0, selectionTop + selectionHeight, Width, Height - (selectionTop + selectionHeight));
	}

	private static void SetRectangleParams(Rectangle rectangle, double left, double top, double width, double height)
	{
		Canvas.SetLeft(rectangle, left);
		Canvas.SetTop(rectangle, top);
		rectangle.Width = width;
		rectangle.Height = height;
	}
}
