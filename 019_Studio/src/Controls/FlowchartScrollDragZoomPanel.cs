/*
 * Hosts content in a scroll viewer and lets the user pan it by dragging with configurable mouse
 * buttons, or zoom it around the pointer with Ctrl and the wheel. The content presenter is placed
 * by a scale transform followed by a translate transform. The root panel's explicit width and
 * height set the scrollable extent, and the scroll viewer's offset picks the visible window. Drag
 * and wheel zoom each compute, per axis, a new translate, root panel size and scroll offset, then
 * apply them in that order with layout updates in between. Pointer moves only record a position,
 * which is applied once per rendering tick. A border follows the content and its left and top
 * margins, and ScrollZoomDragSizeChanged reports each change.
 */
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Extensions;
using UI.Flowchart.Models;
using UI.Flowchart.Services.CanvasShiftDirection;

namespace Studio.Controls
{
    /// <summary>
    /// The template should supply these named parts; most methods that use one return early when it
    /// was not found.
    /// </summary>
    [TemplatePart(Name = ScrollViewerPartName, Type = typeof(ScrollViewer))]
    [TemplatePart(Name = RootPanelPartName, Type = typeof(Panel))]
    [TemplatePart(Name = ContentBorderPartName, Type = typeof(Border))]
    [TemplatePart(Name = ContentPresenterPartName, Type = typeof(ContentPresenter))]
    public sealed class FlowchartScrollDragZoomPanel : ContentControl
    {
        private const string ScrollViewerPartName = "PART_ScrollViewer";
        private const string RootPanelPartName = "PART_RootPanel";
        private const string ContentBorderPartName = "PART_ContentBorder";
        private const string ContentPresenterPartName = "PART_ContentPresenter";
        /// <summary>
        /// The two scroll bar names are looked up in the scroll viewer's own template name scope,
        /// not in this control's, so they must match the ScrollViewer template in use.
        /// </summary>
        private const string VerticalScrollBarPartName = "PART_VerticalScrollBar";
        private const string HorizontalScrollBarPartName = "PART_HorizontalScrollBar";
        /// <summary>
        /// Gap kept between a revealed bounds edge and the viewport edge when BringBoundsIntoView
        /// scrolls, in the same scaled root-panel units as the scroll offset.
        /// </summary>
        private const double BringBoundsIntoViewOffset = 20;

        #region Styled Properties
        /// <summary>
        /// Both scroll bar visibility properties default to Disabled, are not inherited and bind
        /// one-way by default.
        /// </summary>
        public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, ScrollBarVisibility>(
                "HorizontalScrollBarVisibility",
                ScrollBarVisibility.Disabled,
                false,
                BindingMode.OneWay);

        public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, ScrollBarVisibility>(
                "VerticalScrollBarVisibility",
                ScrollBarVisibility.Disabled,
                false,
                BindingMode.OneWay);

        /// <summary>
        /// Lower bound passed to Math.Clamp together with MaxZoomLevel by both Zoom overloads; keep
        /// it no greater than MaxZoomLevel, since Math.Clamp throws ArgumentException when the
        /// minimum exceeds the maximum.
        /// </summary>
        public static readonly StyledProperty<double> MinZoomLevelProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(
                "MinZoomLevel",
                0.2,
                false,
                BindingMode.OneWay);

        public static readonly StyledProperty<double> MaxZoomLevelProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(
                "MaxZoomLevel",
                2,
                false,
                BindingMode.OneWay);

        /// <summary>
        /// Fixed amount added or removed per wheel event; only the sign of the wheel delta is used,
        /// so a large delta still moves one step, e.g. from 1.0 to 1.1 with the default.
        /// </summary>
        public static readonly StyledProperty<double> ZoomStepProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(
                "ZoomStep",
                0.1,
                false,
                BindingMode.OneWay);

        /// <summary>
        /// Pressing either this button or SecondaryDragButton starts a pan; the two are handled
        /// identically on press and release.
        /// </summary>
        public static readonly StyledProperty<MouseButton> DragButtonProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, MouseButton>(
                "DragButton",
                MouseButton.Middle);

        public static readonly StyledProperty<MouseButton> SecondaryDragButtonProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, MouseButton>(
                "SecondaryDragButton",
                MouseButton.XButton1);

        /// <summary>
        /// Cursor set on the control while a pan runs; on release the control's cursor is set to
        /// Cursor.Default, not back to whatever it was before.
        /// </summary>
        public static readonly StyledProperty<Cursor> DragCursorProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, Cursor>(
                nameof(DragCursor),
                CustomCursors.GrabCursor);

        /// <summary>
        /// A styled property, so styles and bindings can react to a pan; only this control sets it,
        /// through the private setter.
        /// </summary>
        public static readonly StyledProperty<bool> IsDraggingProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, bool>(nameof(IsDragging));

        /// <summary>
        /// Unscaled extra area reserved left of the content. Every use multiplies it by the zoom
        /// level, and the layout checks test translate + margin·zoom against zero while placing the
        /// content at |margin|·zoom, so the formulas expect zero or a negative value. Example: a
        /// margin of -20 at zoom 1.5 keeps the content at least 30 pixels from the root panel's
        /// left edge.
        /// </summary>
        public static readonly StyledProperty<double> ContentLeftMarginProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(
                nameof(ContentLeftMargin),
                0);

        /// <summary>
        /// Vertical counterpart of ContentLeftMargin, used by the same formulas with Y, heights and
        /// the vertical scroll offset.
        /// </summary>
        public static readonly StyledProperty<double> ContentTopMarginProperty =
            AvaloniaProperty.Register<FlowchartScrollDragZoomPanel, double>(
                nameof(ContentTopMargin),
                0);
        #endregion

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public double MinZoomLevel
        {
            get => GetValue(MinZoomLevelProperty);
            set => SetValue(MinZoomLevelProperty, value);
        }

        public double MaxZoomLevel
        {
            get => GetValue(MaxZoomLevelProperty);
            set => SetValue(MaxZoomLevelProperty, value);
        }

        public double ZoomStep
        {
            get => GetValue(ZoomStepProperty);
            set => SetValue(ZoomStepProperty, value);
        }

        public MouseButton DragButton
        {
            get => GetValue(DragButtonProperty);
            set => SetValue(DragButtonProperty, value);
        }

        public MouseButton SecondaryDragButton
        {
            get => GetValue(SecondaryDragButtonProperty);
            set => SetValue(SecondaryDragButtonProperty, value);
        }

        public Cursor DragCursor
        {
            get => GetValue(DragCursorProperty);
            set => SetValue(DragCursorProperty, value);
        }

        public bool IsDragging
        {
            get => GetValue(IsDraggingProperty);
            private set => SetValue(IsDraggingProperty, value);
        }

        /// <summary>
        /// Plain CLR property with no change notification; true from a pointer press on either
        /// scroll bar until the release on it.
        /// </summary>
        public bool IsScrolling { get; private set; }

        public double ContentLeftMargin
        {
            get => GetValue(ContentLeftMarginProperty);
            set => SetValue(ContentLeftMarginProperty, value);
        }

        public double ContentTopMargin
        {
            get => GetValue(ContentTopMarginProperty);
            set => SetValue(ContentTopMarginProperty, value);
        }

        /// <summary>
        /// Setting goes through Zoom(double), which clamps and rescales about the content origin
        /// but leaves the translate, scroll offset and root panel size unchanged; only wheel zoom
        /// keeps a point fixed and adjusts the scroll extent.
        /// </summary>
        public double ZoomLevel
        {
            get => _zoomLevel;
            set => Zoom(value);
        }

        /// <summary>
        /// Current horizontal translate of the content inside the root panel, in already-scaled
        /// pixels; 0 until the template creates the transforms.
        /// </summary>
        public double ContentXOffset
        {
            get => _contentTranslateTransform?.X ?? 0;
        }

        public double ContentYOffset
        {
            get => _contentTranslateTransform?.Y ?? 0;
        }

        /// <summary>
        /// The template's scroll viewer, or null before the template is applied or when that part
        /// is absent.
        /// </summary>
        public ScrollViewer ScrollViewer
        {
            get => _scrollViewer;
        }

        /// <summary>
        /// Raised with empty arguments after each drag frame, each Ctrl+wheel zoom and each scroll
        /// change that happens outside a drag.
        /// </summary>
        public event EventHandler ScrollZoomDragSizeChanged;

        /// <summary>
        /// Nearest Flowchart ancestor found at template time, possibly null; pointer presses are
        /// ignored while it reports IsDragOver.
        /// </summary>
        private Flowchart _flowchart;
        private ScrollViewer _scrollViewer;
        private Panel _rootPanel;
        private Border _contentBorder;
        private ContentPresenter _contentPresenter;
        private ScrollBar _verticalScrollBar;
        private ScrollBar _horizontalScrollBar;
        /// <summary>
        /// Scale and translate sit in one TransformGroup in that order, so translate values are in
        /// scaled pixels and are never multiplied by the zoom again.
        /// </summary>
        private ScaleTransform _contentScaleTransform;
        private TranslateTransform _contentTranslateTransform;
        /// <summary>
        /// Subscription tokens for the class-level key handlers, disposed and cleared by
        /// RemoveKeyClassHandlers.
        /// </summary>
        private IDisposable _keyDownClassHandler;
        private IDisposable _keyUpClassHandler;
        /// <summary>
        /// Scaled offset from the content's top-left to the pressed point, captured on press and
        /// subtracted from later pointer positions while dragging.
        /// </summary>
        private Point _dragButtonDownPos;
        /// <summary>
        /// Latest pointer position in scroll viewer coordinates during a drag; the default (0,0)
        /// means nothing is pending, so the render tick skips it, including a pointer that is
        /// exactly at that origin.
        /// </summary>
        private Point _scrollViewerMousePos;
        /// <summary>
        /// Current zoom factor, starting at 1 and kept within MinZoomLevel and MaxZoomLevel by both
        /// Zoom overloads.
        /// </summary>
        private double _zoomLevel = 1;
        /// <summary>
        /// True while either Ctrl key is held; decides whether the wheel zooms here or passes on to
        /// scroll.
        /// </summary>
        private bool _isZooming;

        private readonly CanvasShiftService _canvasShiftService;

        /// <summary>
        /// Source of the per-frame Rendering event that applies the latest drag position.
        /// </summary>
        private readonly CompositionTargetEx _compositionTarget;

        /// <summary>
        /// The shift service receives this control and the drag adjustment routine as a callback.
        /// Pointer handlers are attached to the control itself, so they see press, release and move
        /// events that reach it unhandled from anywhere over it.
        /// </summary>
        public FlowchartScrollDragZoomPanel()
        {
            _canvasShiftService = new CanvasShiftService(this, AdjustScrollAndContentPosOnDrag);
            _compositionTarget = new CompositionTargetEx();
            PointerPressed += HandlePreviewMouseDown;
            PointerReleased += HandleMouseUp;
            PointerMoved += HandleMouseMove;
        }

        /// <summary>
        /// Each template application re-reads the parts, resubscribes their events and builds fresh
        /// transforms; the stored zoom level carries over, but a translate held in the previous
        /// transform does not.
        /// </summary>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            _flowchart = this.FindAncestorOfType<Flowchart>();
            _scrollViewer = e.NameScope.Find<ScrollViewer>(ScrollViewerPartName);
            _rootPanel = e.NameScope.Find<Panel>(RootPanelPartName);
            _contentBorder = e.NameScope.Find<Border>(ContentBorderPartName);
            _contentPresenter = e.NameScope.Find<ContentPresenter>(ContentPresenterPartName);

            // Forces the scroll viewer's template to be applied now, so its scroll bars exist and
            // can be found in its name scope straight away.
            _scrollViewer?.ApplyTemplate();
            _verticalScrollBar = _scrollViewer?.FindNameScope()?.Find<ScrollBar>(VerticalScrollBarPartName);
            _horizontalScrollBar = _scrollViewer?.FindNameScope()?.Find<ScrollBar>(HorizontalScrollBarPartName);

            if (_scrollViewer is not null)
            {
                // Registered for the tunnel phase, so the wheel reaches this handler before the
                // scroll viewer's own scrolling; the handler marks the event handled when it
                // zooms.
                _scrollViewer.AddHandler(PointerWheelChangedEvent, HandleScrollViewerPreviewMouseWheel, RoutingStrategies.Tunnel);
                _scrollViewer.ScrollChanged += HandleScrollViewerScrollChanged;
            }

            if (_verticalScrollBar is not null)
            {
                _verticalScrollBar.PointerPressed += HandleScrollBarMouseDown;
                _verticalScrollBar.PointerReleased += HandleScrollBarMouseUp;
            }

            if (_horizontalScrollBar is not null)
            {
                _horizontalScrollBar.PointerPressed += HandleScrollBarMouseDown;
                _horizontalScrollBar.PointerReleased += HandleScrollBarMouseUp;
            }

            InitTransforms();

            // Ctrl is tracked through class handlers on every TopLevel, with handled events
            // included, so zooming works even when the key press is handled elsewhere; these
            // handlers replace any added earlier and are removed while the panel is detached.
            AddKeyClassHandlers();
        }

        /// <summary>
        /// Re-adds the key handlers on attach because detaching removes them and OnApplyTemplate
        /// may not run again for a reattached control.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            AddKeyClassHandlers();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            RemoveKeyClassHandlers();
            // A Ctrl release is not seen while detached.
            _isZooming = false;
        }

        private void AddKeyClassHandlers()
        {
            // Clears any earlier subscriptions first, so the calls from both OnApplyTemplate and
            // OnAttachedToVisualTree never stack duplicate handlers.
            RemoveKeyClassHandlers();
            _keyDownClassHandler = InputElement.KeyDownEvent.AddClassHandler<TopLevel>(HandleKeyDown, handledEventsToo: true);
            _keyUpClassHandler = InputElement.KeyUpEvent.AddClassHandler<TopLevel>(HandleKeyUp, handledEventsToo: true);
        }

        private void RemoveKeyClassHandlers()
        {
            _keyDownClassHandler?.Dispose();
            _keyUpClassHandler?.Dispose();
            _keyDownClassHandler = null;
            _keyUpClassHandler = null;
        }

        /// <summary>
        /// Does nothing without a content presenter. Otherwise it creates new scale and translate
        /// transforms and applies the stored zoom level to the new scale through Zoom(double),
        /// which also refreshes the border because the translate already exists by then.
        /// </summary>
        private void InitTransforms()
        {
            if (_contentPresenter is null)
            {
                return;
            }

            TransformGroup transformGroup = new TransformGroup();
            _contentScaleTransform = new ScaleTransform();
            _contentTranslateTransform = new TranslateTransform();
            Zoom(_zoomLevel);
            transformGroup.Children.Add(_contentScaleTransform);
            transformGroup.Children.Add(_contentTranslateTransform);

            _contentPresenter.RenderTransform = transformGroup;
            // Origin at the top-left corner, so scaling grows the content right and down and the
            // translate alone decides where its top-left lands.
            _contentPresenter.RenderTransformOrigin = new RelativePoint(0, 0, RelativeUnit.Relative);

            // When the content resizes, the root panel grows to fit the scaled, translated
            // content.
            _contentPresenter.SizeChanged += HandleContentPanelSizeChanged;
        }

        /// <summary>
        /// Starts a pan on DragButton or SecondaryDragButton: it records the scaled press offset,
        /// shows the drag cursor and subscribes to per-frame rendering, which does the actual
        /// movement. Does nothing before the transforms exist or while the ancestor flowchart
        /// reports a drag-over.
        /// </summary>
        private void HandlePreviewMouseDown(object sender, PointerPressedEventArgs e)
        {
            if (_contentTranslateTransform is null || _flowchart is { IsDragOver: true })
            {
                return;
            }

            var pointerPressedCode = e.GetCurrentPoint(this).Properties.PointerUpdateKind.GetMouseButton();
            switch (pointerPressedCode)
            {
                case var _ when pointerPressedCode == DragButton:
                case var _ when pointerPressedCode == SecondaryDragButton:
                    // A position relative to the presenter accounts for its render transforms, so
                    // it is in unscaled content coordinates; multiplying by the zoom gives the
                    // scaled distance from the content's top-left. Example: zoom 2 and a press at
                    // content (50, 30) with a non-negative translate give (100, 60); a translate X
                    // of -15 would add 15 to X.
                    var clickedPosition = e.GetPosition(_contentPresenter);
                    _dragButtonDownPos = new Point(
                        (clickedPosition.X * _zoomLevel) - Math.Min(_contentTranslateTransform.X, 0),
                        (clickedPosition.Y * _zoomLevel) - Math.Min(_contentTranslateTransform.Y, 0));
                    IsDragging = true;
                    Cursor = DragCursor;
                    _compositionTarget.Rendering += HandleCompositionTargetRendering;
                    break;
            }
        }

        /// <summary>
        /// Ends the pan for either drag button: it restores the default cursor, unsubscribes from
        /// rendering and clears the pending position so a later pan never starts from a stale
        /// point.
        /// </summary>
        private void HandleMouseUp(object sender, PointerReleasedEventArgs e)
        {
            var pointerPressedCode = e.GetCurrentPoint(this).Properties.PointerUpdateKind.GetMouseButton();
            switch (pointerPressedCode)
            {
                case var _ when pointerPressedCode == DragButton:
                case var _ when pointerPressedCode == SecondaryDragButton:
                    IsDragging = false;
                    Cursor = Cursor.Default;
                    _compositionTarget.Rendering -= HandleCompositionTargetRendering;
                    _scrollViewerMousePos = default;
                    break;
            }
        }

        /// <summary>
        /// Only records the pointer position; the movement itself runs on the next rendering tick.
        /// </summary>
        private void HandleMouseMove(object sender, PointerEventArgs e)
        {
            if (!IsDragging)
            {
                return;
            }

            _scrollViewerMousePos = e.GetPosition(_scrollViewer);
        }

        /// <summary>
        /// While dragging, applies the latest recorded position once per frame and then notifies
        /// listeners; frames before the first pointer move are skipped because the position is
        /// still default.
        /// </summary>
        private void HandleCompositionTargetRendering(object sender, TimeSpan e)
        {
            if (IsDragging && _scrollViewerMousePos != default)
            {
                Drag(_scrollViewerMousePos);
                ScrollZoomDragSizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                _isZooming = true;
            }
        }

        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                _isZooming = false;
            }
        }

        /// <summary>
        /// With Ctrl held, zooms one step around the pointer and marks the wheel event handled so
        /// the scroll viewer does not also scroll; without Ctrl the event passes on unchanged.
        /// </summary>
        private void HandleScrollViewerPreviewMouseWheel(object sender, PointerWheelEventArgs e)
        {
            if (!_isZooming)
            {
                return;
            }

            Zoom(e.Delta.Y, e.GetPosition(_contentPresenter));
            ScrollZoomDragSizeChanged?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }

        /// <summary>
        /// Skipped during a drag because each drag frame already raises the event after moving the
        /// content.
        /// </summary>
        private void HandleScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (IsDragging)
            {
                return;
            }

            ScrollZoomDragSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HandleScrollBarMouseDown(object sender, PointerPressedEventArgs e)
        {
            IsScrolling = true;
        }

        private void HandleScrollBarMouseUp(object sender, PointerReleasedEventArgs e)
        {
            IsScrolling = false;
        }

        /// <summary>
        /// Grows the root panel to reach the end of the scaled, translated content, never below its
        /// current arranged size, so it never shrinks here. Example: translate 40, content width
        /// 500 and zoom 1.2 give a required width of 640.
        /// </summary>
        private void HandleContentPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            var requiredWidth = _contentTranslateTransform.X + (_contentPresenter.Bounds.Width * _zoomLevel);
            _rootPanel.Width = Math.Max(requiredWidth, _rootPanel.Bounds.Width);

            var requiredHeight = _contentTranslateTransform.Y + (_contentPresenter.Bounds.Height * _zoomLevel);
            _rootPanel.Height = Math.Max(requiredHeight, _rootPanel.Bounds.Height);
        }

        /// <summary>
        /// Puts the content back against ContentLeftMargin horizontally without moving what is
        /// visible. The content's viewport position is translate minus scroll offset, and each
        /// branch keeps that difference. The comparison value is where the margin area's left edge
        /// sits in the root panel.
        /// </summary>
        private void HandleContentNegativeLeftChanged()
        {
            if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            double newContentTranslateTransformX;
            double newRootPanelWidth;
            double newScrollViewerOffsetX;

            var joinedNegativeMarginForComparison = _contentTranslateTransform.X + (ContentLeftMargin * _zoomLevel);
            // The margin edge is at or left of the scroll offset: the translate drops to
            // |margin|·zoom and the offset falls by the same amount. Example: translate 100,
            // margin -20, zoom 1 and offset 150 give a comparison value of 80, translate 20 and
            // offset 70, and the content stays at -50 in the viewport.
            if (_scrollViewer.Offset.X >= joinedNegativeMarginForComparison)
            {
                newContentTranslateTransformX = Math.Abs(ContentLeftMargin) * _zoomLevel;
                newRootPanelWidth = Math.Max(
                    newContentTranslateTransformX + (_contentPresenter.Bounds.Width * _zoomLevel),
                    _scrollViewer.Offset.X + _scrollViewer.Viewport.Width - joinedNegativeMarginForComparison);
                newScrollViewerOffsetX = _scrollViewer.Offset.X - joinedNegativeMarginForComparison;
            }
            else
            {
                // The margin edge is right of the scroll offset, so the offset folds into the
                // translate and resets to 0. Example: translate 100 at offset 30 becomes translate
                // 70 at offset 0.
                newContentTranslateTransformX = _contentTranslateTransform.X - _scrollViewer.Offset.X;
                newRootPanelWidth = Math.Max(
                    _scrollViewer.Viewport.Width,
                    _contentTranslateTransform.X + (_contentPresenter.Bounds.Width * _zoomLevel));
                newScrollViewerOffsetX = 0;
            }

            _contentTranslateTransform.X = newContentTranslateTransformX;
            _rootPanel.Width = newRootPanelWidth;
            // Layout is updated after the size change and before scrolling, so the scroll viewer
            // measures the new extent before the offset is applied against it.
            _rootPanel.UpdateLayout();
            _scrollViewer.ScrollToHorizontalOffset(newScrollViewerOffsetX);
            _scrollViewer.UpdateLayout();
        }

        /// <summary>
        /// Vertical counterpart of HandleContentNegativeLeftChanged, with the same branches using
        /// Y, heights and the vertical offset.
        /// </summary>
        private void HandleContentNegativeTopChanged()
        {
            if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            double newContentTranslateTransformY;
            double newRootPanelHeight;
            double newScrollViewerOffsetY;

            var joinedNegativeMarginForComparison = _contentTranslateTransform.Y + (ContentTopMargin * _zoomLevel);
            if (_scrollViewer.Offset.Y >= joinedNegativeMarginForComparison)
            {
                newContentTranslateTransformY = Math.Abs(ContentTopMargin) * _zoomLevel;
                newRootPanelHeight = Math.Max(
                    newContentTranslateTransformY + (_contentPresenter.Bounds.Height * _zoomLevel),
                    _scrollViewer.Offset.Y + _scrollViewer.Viewport.Height - joinedNegativeMarginForComparison);
                newScrollViewerOffsetY = _scrollViewer.Offset.Y - joinedNegativeMarginForComparison;
            }
            else
            {
                newContentTranslateTransformY = _contentTranslateTransform.Y - _scrollViewer.Offset.Y;
                newRootPanelHeight = Math.Max(
                    _scrollViewer.Viewport.Height,
                    _contentTranslateTransform.Y + (_contentPresenter.Bounds.Height * _zoomLevel));
                newScrollViewerOffsetY = 0;
            }

            _contentTranslateTransform.Y = newContentTranslateTransformY;
            _rootPanel.Height = newRootPanelHeight;
            _rootPanel.UpdateLayout();
            _scrollViewer.ScrollToVerticalOffset(newScrollViewerOffsetY);
            _scrollViewer.UpdateLayout();
        }

        #region Drag/Zoom/Center Logic
        /// <summary>
        /// Turns the pointer position into where the margin area's edge should sit in the viewport.
        /// Pointer minus the scaled press offset keeps the pressed point under the pointer, and
        /// adding margin·zoom moves from the content origin to the margin edge. Example: pointer X
        /// 150, press offset 100, margin -20 at zoom 2 give 10.
        /// </summary>
        private void Drag(Point scrollViewerMousePos)
        {
            // Calculate the mouse position relative to the viewport content (ContentPresenter)
            var localDragX = scrollViewerMousePos.X - _dragButtonDownPos.X + (ContentLeftMargin * _zoomLevel);
            var localDragY = scrollViewerMousePos.Y - _dragButtonDownPos.Y + (ContentTopMargin * _zoomLevel);
            AdjustScrollAndContentPosOnDrag(localDragX, localDragY);
            UpdateContentBorderBounds();
        }

        /// <summary>
        /// Computes each axis independently, then applies translate, root panel size and scroll
        /// offset in that order, updating layout after each step so the scroll viewer knows the new
        /// extent before the offsets are set. Does nothing if a part or the translate is missing.
        /// </summary>
        private void AdjustScrollAndContentPosOnDrag(double relativeToViewportContentX, double relativeToViewportContentY)
        {
            if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            // In both axes, calculate the following:
            // - Content translate transform offset to apply
            // - The new width or height of the root panel
            // - The scroll offset of the ScrollViewer

            var (contentTranslateTransformX, rootPanelWidth, scrollViewerOffsetX) =
                CalculateAxisAdjustmentOnDrag(
                    relativeToViewportContentX,
                    _scrollViewer.Offset.X,
                    ContentLeftMargin,
                    _contentPresenter.Bounds.Width,
                    _scrollViewer.Viewport.Width);

            var (contentTranslateTransformY, rootPanelHeight, scrollViewerOffsetY) =
                CalculateAxisAdjustmentOnDrag(
                    relativeToViewportContentY,
                    _scrollViewer.Offset.Y,
                    ContentTopMargin,
                    _contentPresenter.Bounds.Height,
                    _scrollViewer.Viewport.Height);

            _contentTranslateTransform.X = contentTranslateTransformX;
            _contentTranslateTransform.Y = contentTranslateTransformY;
            _contentPresenter.UpdateLayout();

            _rootPanel.Width = rootPanelWidth;
            _rootPanel.Height = rootPanelHeight;
            _rootPanel.UpdateLayout();

            _scrollViewer.ScrollToHorizontalOffset(scrollViewerOffsetX);
            _scrollViewer.ScrollToVerticalOffset(scrollViewerOffsetY);
            _scrollViewer.UpdateLayout();
        }

        /// <summary>
        /// Places the margin edge at the requested viewport coordinate while keeping the content's
        /// viewport position, translate minus offset, equal to that coordinate plus |margin|·zoom.
        /// A positive target moves the content inside the root panel; a zero or negative target
        /// scrolls past it instead.
        /// </summary>
        private (double contentTranslateTransformDim, double rootPanelDim, double scrollViewerOffsetDim)
            CalculateAxisAdjustmentOnDrag(
                double targetContentCoordinateRelativeToViewport,
                double currentScrollOffset,
                double contentNegativeMargin,
                double contentSize,
                double viewportSize)
        {
            double contentTranslateTransformDim;
            double rootPanelDim;
            double scrollViewerOffsetDim;
            var scaledContentSize = contentSize * _zoomLevel;

            if (targetContentCoordinateRelativeToViewport > 0)
            {
                // The scroll offset is reduced only by as much as the root panel exceeds the viewport.
                contentTranslateTransformDim = targetContentCoordinateRelativeToViewport + currentScrollOffset + Math.Abs(contentNegativeMargin) * _zoomLevel;
                rootPanelDim = contentTranslateTransformDim + scaledContentSize;
                scrollViewerOffsetDim = currentScrollOffset;
                // Example with zoom 1, target 50, offset 100, margin -20 and viewport 400:
                // translate 170. With content width 100 the panel is 270, narrower than the
                // viewport, so the offset will be limited to 0 and translate drops to 70. With
                // width 250 the panel is 420, the offset becomes min(100, 20) = 20 and translate
                // becomes 90. Either way translate minus offset is 70.
                if (rootPanelDim < viewportSize)
                {
                    contentTranslateTransformDim -= currentScrollOffset;
                }
                else if (rootPanelDim > viewportSize)
                {
                    var requiredScrollReduction = rootPanelDim - viewportSize;
                    scrollViewerOffsetDim = Math.Min(currentScrollOffset, requiredScrollReduction);
                    contentTranslateTransformDim -= (currentScrollOffset - scrollViewerOffsetDim);
                }
            }
            else
            {
                // Expand top-left by the amount dragged up or left.
                contentTranslateTransformDim = Math.Abs(contentNegativeMargin) * _zoomLevel;
                // Example: target -30, margin -20, zoom 1 give translate 20 and offset 30, so the
                // content starts at -10 in the viewport and the margin edge at -30; the panel is
                // at least the viewport plus 30 wide so that offset can be reached.
                rootPanelDim = Math.Max(contentTranslateTransformDim + scaledContentSize, viewportSize + Math.Abs(targetContentCoordinateRelativeToViewport));
                scrollViewerOffsetDim = Math.Abs(targetContentCoordinateRelativeToViewport);
            }

            return (contentTranslateTransformDim, rootPanelDim, scrollViewerOffsetDim);
        }

        /// <summary>
        /// Clamps and stores the level even before the transforms exist, so a level set early is
        /// applied once InitTransforms creates the scale. It rescales about the content origin
        /// only.
        /// </summary>
        private void Zoom(double zoomLevel)
        {
            _zoomLevel = Math.Clamp(zoomLevel, MinZoomLevel, MaxZoomLevel);
            if (_contentScaleTransform is null)
            {
                return;
            }

            _contentScaleTransform.ScaleX = _zoomLevel;
            _contentScaleTransform.ScaleY = _zoomLevel;
            UpdateContentBorderBounds();
        }

        /// <summary>
        /// Makes no change before the transforms exist. Otherwise it steps up on a positive delta
        /// and down on a negative one unless already at that bound, clamps, rescales and then
        /// shifts the layout by the computed change. Example: 1.95 with step 0.1 becomes 2.05 and
        /// clamps to 2.
        /// </summary>
        private void Zoom(double mouseWheelDelta, Point contentPresenterMousePos)
        {
            if (_contentScaleTransform is null)
            {
                return;
            }

            var oldZoomLevel = _zoomLevel;
            if (_zoomLevel < MaxZoomLevel && mouseWheelDelta > 0)
            {
                _zoomLevel += ZoomStep;
            }
            else if (MinZoomLevel < _zoomLevel && mouseWheelDelta < 0)
            {
                _zoomLevel -= ZoomStep;
            }

            _zoomLevel = Math.Clamp(_zoomLevel, MinZoomLevel, MaxZoomLevel);
            _contentScaleTransform.ScaleX = _zoomLevel;
            _contentScaleTransform.ScaleY = _zoomLevel;

            // The change keeps the content point under the mouse in place across the zoom.
            var xChange = contentPresenterMousePos.X * (oldZoomLevel - _zoomLevel);
            var yChange = contentPresenterMousePos.Y * (oldZoomLevel - _zoomLevel);

            // Example: pointer at content X 200 and zoom going from 1 to 1.1 give xChange = -20,
            // so the content must appear 20 pixels further left.
            AdjustScrollAndContentPosOnZoom(xChange, yChange);
            UpdateContentBorderBounds();
        }

        /// <summary>
        /// Adjust content transform, scrollviewer offset and RootPanel Width/Height on zoom.
        /// Both positive and negative x/y change are supported based on whether the zoom is in or out.
        /// </summary>
        /// <param name="xChange">The amount to change current content position relative to root panel x coordinate.</param>
        /// <param name="yChange">The amount to change current content position relative to root panel y coordinate.</param>
        private void AdjustScrollAndContentPosOnZoom(double xChange, double yChange)
        {
            if (_scrollViewer is null || _rootPanel is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            var (contentTranslateTransformX, rootPanelWidth, scrollViewerOffsetX) =
                CalculateAxisAdjustmentOnZoom(
                    xChange,
                    _contentTranslateTransform.X,
                    _scrollViewer.Offset.X,
                    ContentLeftMargin,
                    _contentPresenter.Bounds.Width,
                    _scrollViewer.Viewport.Width);

            var (contentTranslateTransformY, rootPanelHeight, scrollViewerOffsetY) =
                CalculateAxisAdjustmentOnZoom(
                    yChange,
                    _contentTranslateTransform.Y,
                    _scrollViewer.Offset.Y,
                    ContentTopMargin,
                    _contentPresenter.Bounds.Height,
                    _scrollViewer.Viewport.Height);

            _contentTranslateTransform.X = contentTranslateTransformX;
            _contentTranslateTransform.Y = contentTranslateTransformY; 
            _contentPresenter.UpdateLayout();

            _rootPanel.Width = rootPanelWidth;
            _rootPanel.Height = rootPanelHeight;
            _rootPanel.UpdateLayout();

            _scrollViewer.ScrollToHorizontalOffset(scrollViewerOffsetX);
            _scrollViewer.ScrollToVerticalOffset(scrollViewerOffsetY);
            _scrollViewer.UpdateLayout();
        }

        /// <summary>
        /// Keeps the pointed-at spot still by moving translate minus offset by the change. The
        /// offset takes the change when the predicted translate is negative or at or below the
        /// current offset; otherwise the translate takes it. The margin correction then shifts
        /// translate, panel and offset together, which leaves the viewport position as it was.
        /// </summary>
        private (double contentTranslateTransformDim, double rootPanelDim, double scrollViewerOffsetDim)
            CalculateAxisAdjustmentOnZoom(
                double coordinateChange,
                double currentContentCoordinateRelativeToRootPanel,
                double currentScrollOffset,
                double contentNegativeMargin,
                double contentSize,
                double viewportSize)
        {
            double contentTranslateTransformDim;
            double rootPanelDim;
            double scrollViewerOffsetDim;
            var scaledContentSize = contentSize * _zoomLevel;

            // Predicted new coordinate of content following the new zoom level.
            var predictedCoordinateChange = currentContentCoordinateRelativeToRootPanel + coordinateChange;
            double joinedNegativeMarginForComparison;
            // Example: translate 50, offset 100 and change -20 predict 30, which is not above 100,
            // so translate stays 50 and the offset becomes 120. The content moves from -50 to -70
            // in the viewport, and content X 200 stays at viewport 150 (-50 + 200 at zoom 1, -70 +
            // 220 at zoom 1.1).
            if (predictedCoordinateChange < 0 || currentScrollOffset >= predictedCoordinateChange)
            {
                // Keep the content position and take the change on the scroll offset instead.
                contentTranslateTransformDim = currentContentCoordinateRelativeToRootPanel;
                scrollViewerOffsetDim = currentScrollOffset - coordinateChange;
                var finalViewportCoordInRootPanelDim = scrollViewerOffsetDim + viewportSize;
                rootPanelDim = Math.Max(contentTranslateTransformDim + scaledContentSize, finalViewportCoordInRootPanelDim);
            }
            else
            {
                // Example: zoom going from 1 to 0.9 with pointer X 200 gives a change of +20;
                // translate 50 at offset 0 predicts 70, so the content moves 20 to the right
                // inside the panel while the offset stays 0.
                scrollViewerOffsetDim = currentScrollOffset;

                contentTranslateTransformDim = predictedCoordinateChange;
                rootPanelDim = Math.Max(
                    contentTranslateTransformDim + scaledContentSize,
                    viewportSize);

                // Move the content back by as much as the viewport would reach past the root panel.
                var difference = Math.Max(currentScrollOffset + viewportSize - rootPanelDim, 0);
                contentTranslateTransformDim -= difference;
            }

            // If the top/left negative margin is still violated, transfer the deficit to the root panel,
            // the scroll offset and the content position.
            joinedNegativeMarginForComparison = contentTranslateTransformDim + (contentNegativeMargin * _zoomLevel);
            // Example: translate 10, margin -20, zoom 1.1 give -12, so translate, panel size and
            // offset all grow by 12, leaving translate minus offset unchanged and the margin edge
            // at 0.
            if (joinedNegativeMarginForComparison < 0)
            {
                contentTranslateTransformDim -= joinedNegativeMarginForComparison;
                rootPanelDim -= joinedNegativeMarginForComparison;
                scrollViewerOffsetDim -= joinedNegativeMarginForComparison;
            }

            return (contentTranslateTransformDim, rootPanelDim, scrollViewerOffsetDim);
        }

        /// <summary>
        /// Sizes and places the border around the content plus its margin area in scaled pixels,
        /// pushed out by the border thickness so the stroke lies outside that area. It gives the
        /// border its own TranslateTransform when it has no TranslateTransform, replacing any other
        /// transform. Example: translate 20, margin -20, zoom 1, width 300, thickness 1 give left
        /// -1 and width 322.
        /// </summary>
        private void UpdateContentBorderBounds()
        {
            if (_contentBorder is null || _contentPresenter is null || _contentTranslateTransform is null)
            {
                return;
            }

            var borderMarginLeft = _contentTranslateTransform.X + (ContentLeftMargin * _zoomLevel);
            var borderMarginTop = _contentTranslateTransform.Y + (ContentTopMargin * _zoomLevel);
            var borderWidth = (_contentPresenter.Bounds.Width + Math.Abs(ContentLeftMargin)) * _zoomLevel;
            var borderHeight = (_contentPresenter.Bounds.Height + Math.Abs(ContentTopMargin)) * _zoomLevel;

            borderMarginLeft -= _contentBorder.BorderThickness.Left;
            borderMarginTop -= _contentBorder.BorderThickness.Top;
            borderWidth += _contentBorder.BorderThickness.Left + _contentBorder.BorderThickness.Right;
            borderHeight += _contentBorder.BorderThickness.Top + _contentBorder.BorderThickness.Bottom;

            var borderTranslate = _contentBorder.RenderTransform as TranslateTransform;
            if (borderTranslate is null)
            {
                borderTranslate = new TranslateTransform();
                _contentBorder.RenderTransform = borderTranslate;
            }

            borderTranslate.X = borderMarginLeft;
            borderTranslate.Y = borderMarginTop;
            _contentBorder.Width = borderWidth;
            _contentBorder.Height = borderHeight;
        }

        #endregion


        /// <summary>
        /// Takes bounds in unscaled content coordinates, maps them into root-panel coordinates with
        /// the zoom and translate, and scrolls only along the axes where they fall outside the
        /// viewport, leaving a BringBoundsIntoViewOffset gap. Left and top are checked first, so
        /// bounds larger than the viewport align by those edges. Example: zoom 2, translate 10,
        /// bounds left 100 give 210; at offset 300 the new offset is 190.
        /// </summary>
        public void BringBoundsIntoView(RectangleBounds bounds)
        {
            if (_scrollViewer is null || _contentTranslateTransform is null)
            {
                return;
            }

            var offset = (float)_zoomLevel;
            var adjustedBounds = new RectangleBounds(
                (bounds.Left * offset) + (float)_contentTranslateTransform.X,
                (bounds.Top * offset) + (float)_contentTranslateTransform.Y,
                bounds.Width * offset,
                bounds.Height * offset);

            var newScrollViewerOffsetX = _scrollViewer.Offset.X;
            var newScrollViewerOffsetY = _scrollViewer.Offset.Y;
            if (adjustedBounds.Left < _scrollViewer.Offset.X)
            {
                newScrollViewerOffsetX = adjustedBounds.Left - BringBoundsIntoViewOffset;
            }
            else if (adjustedBounds.Right > _scrollViewer.Offset.X + _scrollViewer.Viewport.Width)
            {
                newScrollViewerOffsetX = adjustedBounds.Right - _scrollViewer.Viewport.Width + BringBoundsIntoViewOffset;
            }

            if (adjustedBounds.Top < _scrollViewer.Offset.Y)
            {
                newScrollViewerOffsetY = adjustedBounds.Top - BringBoundsIntoViewOffset;
            }
            else if (adjustedBounds.Bottom > _scrollViewer.Offset.Y + _scrollViewer.Viewport.Height)
            {
                newScrollViewerOffsetY = adjustedBounds.Bottom - _scrollViewer.Viewport.Height + BringBoundsIntoViewOffset;
            }

            _scrollViewer.ScrollToHorizontalOffset(newScrollViewerOffsetX);
            _scrollViewer.ScrollToVerticalOffset(newScrollViewerOffsetY);
        }

        /// <summary>
        /// Sets the direction in which the canvas shifts.
        /// </summary>
        public void SetCanvasShiftMode(ShiftDirections shiftDirection)
        {
            _canvasShiftService.SetCanvasShiftMode(shiftDirection);
        }
    }
}
