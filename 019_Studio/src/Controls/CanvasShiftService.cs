/*
 * Scrolls the flowchart panel a little on every rendered frame, in a direction that a straight or
 * circular calculator computes from the pointer position inside the panel. SetCanvasShiftMode
 * picks the calculator and calls Enable or Disable. The main window's pointer events record
 * whether the pointer is inside the window and where it is relative to the panel's origin, which
 * Enable captures. Enable subscribes HandleCompositionTargetRendering to the composition target.
 * Disable only clears the flag, so frames keep running until the rounded displacement is zero and
 * the handler unsubscribes itself.
 */
using System;
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using UI.Flowchart.Services.CanvasShiftDirection;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Studio.Controls;

internal sealed class CanvasShiftService
{
    private readonly FlowchartScrollDragZoomPanel _scrollDragZoomPanel;
    private readonly Action<double, double>       _adjustScrollAndContentPosOnDrag;
    private readonly CompositionTargetEx          _compositionTarget;
    private readonly TopLevel?                    _mainWindow;

    /// <summary>
    /// Null until the first Straight or Circular mode is set, and every frame returns early until
    /// then.
    /// </summary>
    private DirectionCalculator? _directionCalculator;
    private bool                 _isEnabled;
    /// <summary>
    /// Starts as true in the constructor, so shifting works before any PointerEntered event has
    /// arrived.
    /// </summary>
    private bool                 _isMouseWithinClientArea;
    /// <summary>
    /// Viewport-relative pointer position. It is reset to null by Enable, so frames are skipped
    /// until the next pointer move is measured against the new panel origin.
    /// </summary>
    private Avalonia.Point?      _currentMousePos;
    /// <summary>
    /// Panel's top-left corner in main-window coordinates. It is captured once in Enable and not
    /// refreshed while shifting runs.
    /// </summary>
    private Avalonia.Point       _flowchartMainWindowPos;
    private ShiftDirections      _shiftDirection;

    internal CanvasShiftService(
        FlowchartScrollDragZoomPanel scrollDragZoomPanel,
        Action<double, double> adjustScrollAndContentPosOnDrag
    )
    {
        _scrollDragZoomPanel             = scrollDragZoomPanel;
        _adjustScrollAndContentPosOnDrag = adjustScrollAndContentPosOnDrag;

        _compositionTarget = new CompositionTargetEx();

        // A main window exists only under a classic desktop lifetime. Without one, no pointer
        // handlers are attached, _currentMousePos stays null and every frame returns early.
        _mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        _isMouseWithinClientArea = true;

        if (_mainWindow != null)
        {
            _mainWindow.PointerEntered += HandleMainWindowMouseEnter;
            _mainWindow.PointerExited  += HandleMainWindowMouseLeave;
            _mainWindow.PointerMoved   += HandleMainWindowMouseMove;
        }
    }

    internal void SetCanvasShiftMode(ShiftDirections shiftDirection)
    {
        // The field starts at the enum's default value, so passing that value as the first mode
        // does nothing.
        if (_shiftDirection == shiftDirection)
        {
            return;
        }

        switch (shiftDirection)
        {
            // Switching straight from Circular to Straight replaces the calculator, but Enable
            // returns early, so the Rendering handler stays subscribed only once.
            case ShiftDirections.Straight:
                _directionCalculator = new StraightDirectionCalculator();
                Enable();
                break;

            case ShiftDirections.Circular:
                _directionCalculator = new CircularDirectionCalculator();
                Enable();
                break;

            // Off keeps the calculator and the frame subscription;
            // HandleCompositionTargetRendering removes itself later.
            case ShiftDirections.Off:
                Disable();
                break;
        }

        _shiftDirection = shiftDirection;
    }

    private void HandleMainWindowMouseEnter(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        _isMouseWithinClientArea = true;
    }

    private void HandleMainWindowMouseLeave(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        _isMouseWithinClientArea = false;
    }

    private void HandleMainWindowMouseMove(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        // GetPosition(null) is relative to the top level. Subtracting the panel origin makes the
        // position viewport-relative: a pointer at (300,200) over a panel at (100,50) gives
        // (200,150).
        _currentMousePos = e.GetPosition(null) - _flowchartMainWindowPos;
    }

    private void HandleCompositionTargetRendering(object? sender, TimeSpan renderingTime)
    {
        if (_directionCalculator == null ||
            _scrollDragZoomPanel.ScrollViewer == null ||
            _currentMousePos is not { } currentMousePos
           )
        {
            return;
        }

        // While disabled or outside the window, the calculator receives a null position instead of
        // the pointer.
        _directionCalculator.SetViewportMousePos(_isEnabled && _isMouseWithinClientArea ? new Vector2((float) currentMousePos.X, (float) currentMousePos.Y) : null);

        _directionCalculator.SetViewportSize((float) _scrollDragZoomPanel.Bounds.Width, (float) _scrollDragZoomPanel.Bounds.Height);

        Vector2 direction = _directionCalculator.ComputeDirection(renderingTime);

        // Rounding to two decimals turns residues like 0.004 into 0, so a nearly stopped motion
        // counts as stopped.
        float displaceX = MathF.Round(direction.X, 2);
        float displaceY = MathF.Round(direction.Y, 2);

        // Unsubscribes only when both rounded components are zero and the service is disabled.
        // While enabled, the handler keeps running even with zero displacement.
        if (displaceX == 0.0f && displaceY == 0.0f && !_isEnabled)
        {
            _compositionTarget.Rendering -= HandleCompositionTargetRendering;

            return;
        }

        // Current content position plus this frame's displacement. For example, ContentXOffset 10,
        // scroll X 40, left margin 20, zoom 1.5 and displaceX 2 give 10-40+30+2 = 2.
        double xOffset = _scrollDragZoomPanel.ContentXOffset - _scrollDragZoomPanel.ScrollViewer.Offset.X + _scrollDragZoomPanel.ContentLeftMargin * _scrollDragZoomPanel.ZoomLevel + displaceX;
        double yOffset = _scrollDragZoomPanel.ContentYOffset - _scrollDragZoomPanel.ScrollViewer.Offset.Y + _scrollDragZoomPanel.ContentTopMargin * _scrollDragZoomPanel.ZoomLevel + displaceY;

        _adjustScrollAndContentPosOnDrag(xOffset, yOffset);
    }

    private void Enable()
    {
        if (_isEnabled)
        {
            return;
        }

        _isEnabled = true;

        if (_mainWindow != null)
        {
            // If no transform to the window exists, the origin falls back to (0,0).
            _flowchartMainWindowPos = _scrollDragZoomPanel.TransformToVisual(_mainWindow)?.Transform(default(Avalonia.Point)) ?? default;

            _currentMousePos = null;
        }

        _compositionTarget.Rendering += HandleCompositionTargetRendering;
    }

    private void Disable()
    {
        if (!_isEnabled)
        {
            return;
        }

        // Leaves the subscription in place; the rendering handler ends it once the displacement
        // reaches zero.
        _isEnabled = false;
    }
}
