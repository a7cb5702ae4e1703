/*
 * Lets a control be moved by pointer drag or by code, by driving a TranslateTransform that it
 * installs as the control's RenderTransform. Drags start on ElementForDragging: a left press
 * records the grab point and subscribes to the CompositionTargetEx Rendering event, PointerMoved
 * on the attached control stores the latest window position, and each Rendering tick turns that
 * position into new offsets through SetPosition. Code moves go through SetPosition or
 * AddToPosition, either clamped and immediate or animated per axis with cancellable Avalonia
 * animations. XOffset and YOffset mirror the transform through its Changed event, and an optional
 * attach point snaps the control back while it stays within DetachOffset.
 */
using System;
using System.Numerics;
using System.Threading;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using AvaloniaEdit.Utils;
using Studio.Controls;

namespace Studio.Behaviors
{
    public sealed class RepositionBehavior : Behavior<Control>
    {
        /// <summary>
        /// Current horizontal offset, copied from the transform whenever it changes, so it also
        /// follows each animation frame; read-only to callers.
        /// </summary>
        public static readonly StyledProperty<double> XOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(XOffset));

        public static readonly StyledProperty<double> YOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(YOffset));

        /// <summary>
        /// End value of the latest move on this axis; while an animation runs it already holds the
        /// destination, not the in-flight value.
        /// </summary>
        public static readonly StyledProperty<double> TargetXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(TargetXOffset));

        public static readonly StyledProperty<double> TargetYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(TargetYOffset));

        /// <summary>
        /// Lower clamp for immediate moves; the default of 0 means negative offsets are pulled back
        /// to 0 unless this is lowered.
        /// </summary>
        public static readonly StyledProperty<double> MinXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(MinXOffset));

        public static readonly StyledProperty<double> MinYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(MinYOffset));

        /// <summary>
        /// Upper clamp for immediate moves; positive infinity by default, so no upper limit applies
        /// until one is set.
        /// </summary>
        public static readonly StyledProperty<double> MaxXOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(MaxXOffset), double.PositiveInfinity);

        public static readonly StyledProperty<double> MaxYOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(MaxYOffset), double.PositiveInfinity);

        /// <summary>
        /// When neither drag axis is allowed, presses and releases on ElementForDragging start or
        /// end no drag.
        /// </summary>
        public static readonly StyledProperty<bool> AllowDragOnXAxisProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(
            nameof(AllowDragOnXAxis));

        public static readonly StyledProperty<bool> AllowDragOnYAxisProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(
            nameof(AllowDragOnYAxis));

        public static readonly StyledProperty<bool> IsDraggingProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(
            nameof(IsDragging));

        /// <summary>
        /// Control whose pointer presses start a drag; it can differ from the control that moves.
        /// </summary>
        public static readonly StyledProperty<Control> ElementForDraggingProperty = AvaloniaProperty.Register<RepositionBehavior, Control>(
            nameof(ElementForDragging));

        public static readonly StyledProperty<KeySpline> AnimationKeySplineProperty = AvaloniaProperty.Register<RepositionBehavior, KeySpline>(
            nameof(AnimationKeySpline),
            new KeySpline(0.25d, 0.1d, 0.25d, 1d));

        public static readonly StyledProperty<TimeSpan> AnimationKeyTimeProperty = AvaloniaProperty.Register<RepositionBehavior, TimeSpan>(
            nameof(AnimationKeyTime),
            TimeSpan.FromMilliseconds(300d));

        /// <summary>
        /// While true, drags stay snapped to (XAttach, YAttach) until the computed position leaves
        /// the detach square; the drag code only ever clears it.
        /// </summary>
        public static readonly StyledProperty<bool> IsAttachedProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(
            nameof(IsAttached));

        /// <summary>
        /// Half the side of the square around the attach point inside which an attached drag stays
        /// snapped.
        /// </summary>
        public static readonly StyledProperty<double> DetachOffsetProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(DetachOffset));

        public static readonly StyledProperty<double> XAttachProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(XAttach));

        public static readonly StyledProperty<double> YAttachProperty = AvaloniaProperty.Register<RepositionBehavior, double>(
            nameof(YAttach));

        public static readonly StyledProperty<bool> ChangeCursorProperty = AvaloniaProperty.Register<RepositionBehavior, bool>(
            nameof(ChangeCursor), true);

        /// <summary>
        /// Pointer position inside the attached control at press time, subtracted from each target
        /// so the grabbed point stays under the pointer.
        /// </summary>
        private Point _clickPosition;

        /// <summary>
        /// Latest window-relative pointer position during a drag; default means no move has been
        /// seen yet since the last release.
        /// </summary>
        private Point _parentWindowMousePosition;

        /// <summary>
        /// Replaced after each cancel, because a cancelled source cannot be reused for the next
        /// animation.
        /// </summary>
        private CancellationTokenSource _xAnimationCTS;

        private CancellationTokenSource _yAnimationCTS;

        private readonly TranslateTransform _targetTransform;

        private readonly Animation _xAnimation;

        private readonly Animation _yAnimation;

        /// <summary>
        /// Its Rendering event drives drag updates and is only subscribed while a drag is in
        /// progress.
        /// </summary>
        private readonly CompositionTargetEx _compositionTarget;

        public double XOffset
        {
            get => GetValue(XOffsetProperty);
            private set => SetValue(XOffsetProperty, value);
        }

        public double YOffset
        {
            get => GetValue(YOffsetProperty);
            private set => SetValue(YOffsetProperty, value);
        }

        public double TargetXOffset
        {
            get => GetValue(TargetXOffsetProperty);
            private set => SetValue(TargetXOffsetProperty, value);
        }

        public double TargetYOffset
        {
            get => GetValue(TargetYOffsetProperty);
            private set => SetValue(TargetYOffsetProperty, value);
        }

        public double MinXOffset
        {
            get => GetValue(MinXOffsetProperty);
            set => SetValue(MinXOffsetProperty, value);
        }

        public double MinYOffset
        {
            get => GetValue(MinYOffsetProperty);
            set => SetValue(MinYOffsetProperty, value);
        }

        public double MaxXOffset
        {
            get => GetValue(MaxXOffsetProperty);
            set => SetValue(MaxXOffsetProperty, value);
        }

        public double MaxYOffset
        {
            get => GetValue(MaxYOffsetProperty);
            set => SetValue(MaxYOffsetProperty, value);
        }

        public bool AllowDragOnXAxis
        {
            get => GetValue(AllowDragOnXAxisProperty);
            set => SetValue(AllowDragOnXAxisProperty, value);
        }

        public bool AllowDragOnYAxis
        {
            get => GetValue(AllowDragOnYAxisProperty);
            set => SetValue(AllowDragOnYAxisProperty, value);
        }

        public bool IsDragging
        {
            get => GetValue(IsDraggingProperty);
            set => SetValue(IsDraggingProperty, value);
        }

        public Control ElementForDragging
        {
            get => GetValue(ElementForDraggingProperty);
            set => SetValue(ElementForDraggingProperty, value);
        }

        public KeySpline AnimationKeySpline
        {
            get => GetValue(AnimationKeySplineProperty);
            set => SetValue(AnimationKeySplineProperty, value);
        }

        public TimeSpan AnimationKeyTime
        {
            get => GetValue(AnimationKeyTimeProperty);
            set => SetValue(AnimationKeyTimeProperty, value);
        }

        public bool IsAttached
        {
            get => GetValue(IsAttachedProperty);
            set => SetValue(IsAttachedProperty, value);
        }

        public double DetachOffset
        {
            get => GetValue(DetachOffsetProperty);
            set => SetValue(DetachOffsetProperty, value);
        }

        public double XAttach
        {
            get => GetValue(XAttachProperty);
            set => SetValue(XAttachProperty, value);
        }

        public double YAttach
        {
            get => GetValue(YAttachProperty);
            set => SetValue(YAttachProperty, value);
        }

        public bool ChangeCursor
        {
            get => GetValue(ChangeCursorProperty);
            set => SetValue(ChangeCursorProperty, value);
        }

        /// <summary>
        /// Builds the transform and a two-keyframe animation per axis; the setters of the keyframes
        /// are filled in each time an animation starts.
        /// </summary>
        public RepositionBehavior()
        {
            _targetTransform = new TranslateTransform();
            _targetTransform.Changed += HandleTargetTransformChanged;

            // The spline is read here, so the keyframes take the value AnimationKeySpline has at
            // construction.
            var keyFrame0 = new KeyFrame()
            {
                KeySpline = AnimationKeySpline,
                Cue = new Cue(0),
            };
            var keyFrame1 = new KeyFrame()
            {
                KeySpline = AnimationKeySpline,
                Cue = new Cue(1),
            };

            // FillMode.Forward keeps the end value on the transform after the animation finishes.
            _xAnimation = new Animation()
            {
                Duration = AnimationKeyTime,
                FillMode = FillMode.Forward,
            };
            _xAnimation.Children.Add(keyFrame0);
            _xAnimation.Children.Add(keyFrame1);

            _yAnimation = new Animation()
            {
                Duration = AnimationKeyTime,
                FillMode = FillMode.Forward,
            };
            _yAnimation.Children.Add(keyFrame0);
            _yAnimation.Children.Add(keyFrame1);

            _xAnimationCTS = new CancellationTokenSource();
            _yAnimationCTS = new CancellationTokenSource();

            _compositionTarget = new CompositionTargetEx();
        }

        /// <summary>
        /// Class handlers make attach-point, drag-element and duration changes take effect on every
        /// instance.
        /// </summary>
        static RepositionBehavior()
        {
            XAttachProperty.Changed.AddClassHandler<RepositionBehavior>(HandleXAttachPropertyChanged);
            YAttachProperty.Changed.AddClassHandler<RepositionBehavior>(HandleYAttachPropertyChanged);
            IsAttachedProperty.Changed.AddClassHandler<RepositionBehavior>(HandleIsAttachedPropertyChanged);
            ElementForDraggingProperty.Changed.AddClassHandler<RepositionBehavior>(HandleElementForDraggingPropertyChanged);
            // Keeps both animation durations in step with AnimationKeyTime, which the constructor
            // only read once.
            AnimationKeyTimeProperty.Changed.AddClassHandler<RepositionBehavior>(HandleAnimationKeyTimePropertyChanged);
        }

        public TranslateTransform TargetTransform
        {
            get => _targetTransform;
        }

        /// <summary>
        /// Maps window positions to target positions during drags; created lazily on the first drag
        /// tick if nothing set it.
        /// </summary>
        internal TargetPositionProvider TargetPositionProvider { get; set; }

        public event EventHandler PositionChanged;

        public event EventHandler DragStateChanged;

        /// <summary>
        /// Replaces any RenderTransform the control had, so all positioning goes through this
        /// behavior's transform.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.PointerMoved += AssociatedObject_MouseMove;
            AssociatedObject.RenderTransform = _targetTransform;
        }

        /// <summary>
        /// The Rendering subscription is not touched here; it is removed only by a left-button
        /// release.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            DetachEventHandlersToElementForDragging();

            AssociatedObject.PointerMoved -= AssociatedObject_MouseMove;
        }

        /// <summary>
        /// Relative move by the vector, going through the clamped, non-animated path of
        /// SetPosition.
        /// </summary>
        public void AddToPosition(Vector2 value)
        {
            SetPosition(XOffset + value.X, YOffset + value.Y);
        }

        /// <summary>
        /// A null argument keeps the current offset on that axis. With animate the move is neither
        /// clamped nor reported through PositionChanged; otherwise each axis is clamped unless it
        /// is animating. Example with MinXOffset 0 and MaxXOffset infinity: x of -5 becomes 0, and
        /// PositionChanged fires only if that differs from the transform's X.
        /// </summary>
        public void SetPosition(double? xValue = null, double? yValue = null, bool animate = false)
        {
            var x = (xValue.HasValue) ? (xValue.GetValueOrDefault()) : (XOffset);
            var y = (yValue.HasValue) ? (yValue.GetValueOrDefault()) : (YOffset);

            if (animate)
            {
                BeginAnimationXOffset(x);
                BeginAnimationYOffset(y);
            }
            else
            {
                // An axis that is still animating is left unclamped here, and SetXOffset below
                // also refuses to change it.
                if (_targetTransform.IsAnimating(TranslateTransform.XProperty) == false)
                {
                    // The clamped value passes through float before it reaches the transform.
                    x = (float) Math.Clamp(x, MinXOffset, MaxXOffset);
                }

                if (_targetTransform.IsAnimating(TranslateTransform.YProperty) == false)
                {
                    y = (float) Math.Clamp(y, MinYOffset, MaxYOffset);
                }

                var hasXChanged = SetXOffset(x);
                var hasYChanged = SetYOffset(y);

                if (hasXChanged || hasYChanged)
                {
                    PositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns false without change when X already equals the value or an animation owns X,
        /// which lets SetPosition raise PositionChanged only on real changes.
        /// </summary>
        private bool SetXOffset(double x)
        {
            if (_targetTransform.X == x || _targetTransform.IsAnimating(TranslateTransform.XProperty))
            {
                return false;
            }

            TargetXOffset = x;
            // Setting X raises the transform's Changed event, which copies the value into XOffset.
            _targetTransform.X = x;

            return true;
        }

        private bool SetYOffset(double y)
        {
            if (_targetTransform.Y == y || _targetTransform.IsAnimating(TranslateTransform.YProperty))
            {
                return false;
            }

            TargetYOffset = y;
            _targetTransform.Y = y;

            return true;
        }

        /// <summary>
        /// Skips when XOffset already equals the target. A running X animation is cancelled first,
        /// and the new one starts from the transform's current X, so an interrupted move continues
        /// smoothly from where it stopped.
        /// </summary>
        private void BeginAnimationXOffset(double x)
        {
            if (XOffset == x)
            {
                return;
            }

            if (_targetTransform.IsAnimating(TranslateTransform.XProperty))
            {
                _xAnimationCTS?.Cancel();
                _xAnimationCTS?.Dispose();
                _xAnimationCTS = new CancellationTokenSource();
            }

            _xAnimation.Children[0].Setters.Clear();
            _xAnimation.Children[0].Setters.Add(new Setter()
            {
                Property = TranslateTransform.XProperty,
                Value = _targetTransform.X,
            });
            _xAnimation.Children[1].Setters.Clear();
            _xAnimation.Children[1].Setters.Add(new Setter()
            {
                Property = TranslateTransform.XProperty,
                Value = x,
            });

            // Set before the animation runs so observers see the destination at once.
            TargetXOffset = x;

            // Started without awaiting; completion or cancellation is not observed here.
            _xAnimation.RunAsync(_targetTransform, _xAnimationCTS.Token);
        }

        /// <summary>
        /// Same steps as the X animation, applied to the Y property and its own cancellation
        /// source.
        /// </summary>
        private void BeginAnimationYOffset(double y)
        {
            if (YOffset == y)
            {
                return;
            }

            if (_targetTransform.IsAnimating(TranslateTransform.YProperty))
            {
                _yAnimationCTS?.Cancel();
                _yAnimationCTS?.Dispose();
                _yAnimationCTS = new CancellationTokenSource();
            }

            _yAnimation.Children[0].Setters.Clear();
            _yAnimation.Children[0].Setters.Add(new Setter()
            {
                Property = TranslateTransform.YProperty,
                Value = _targetTransform.Y,
            });
            _yAnimation.Children[1].Setters.Clear();
            _yAnimation.Children[1].Setters.Add(new Setter()
            {
                Property = TranslateTransform.YProperty,
                Value = y,
            });

            TargetYOffset = y;

            _yAnimation.RunAsync(_targetTransform, _yAnimationCTS.Token);
        }

        /// <summary>
        /// Does nothing when cursor changes are turned off or no drag element is set.
        /// </summary>
        private void SetCursor(Cursor cursor)
        {
            if (ChangeCursor == false || ElementForDragging == null)
            {
                return;
            }

            ElementForDragging.Cursor = cursor;
        }

        /// <summary>
        /// Release is registered with handledEventsToo set, so a drag still ends when another
        /// handler has already marked the release as handled.
        /// </summary>
        private void AttachEventHandlersToElementForDragging()
        {
            if (ElementForDragging != null)
            {
                ElementForDragging.PointerPressed += ElementForDragging_MouseLeftButtonDown;
                ElementForDragging.AddHandler(InputElement.PointerReleasedEvent, ElementForDragging_MouseLeftButtonUp, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, true);
                ElementForDragging.PointerEntered += ElementForDragging_MouseEnter;
            }
        }

        private void DetachEventHandlersToElementForDragging()
        {
            if (ElementForDragging != null)
            {
                ElementForDragging.PointerPressed -= ElementForDragging_MouseLeftButtonDown;
                ElementForDragging.RemoveHandler(InputElement.PointerReleasedEvent, ElementForDragging_MouseLeftButtonUp);
                ElementForDragging.PointerEntered -= ElementForDragging_MouseEnter;
            }
        }

        /// <summary>
        /// Only a left press starts a drag, and only when at least one axis allows it; the capture
        /// is taken with a newly allocated mouse pointer rather than the pointer from the event.
        /// </summary>
        private void ElementForDragging_MouseLeftButtonDown(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            if (e.GetCurrentPoint(null).Properties.IsLeftButtonPressed == false)
            {
                return;
            }

            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.GrabCursor);

                IsDragging = true;

                _clickPosition = e.GetPosition(AssociatedObject);

                ElementForDragging?.CapturePointer(new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true));

                // Raised after IsDragging is set, so listeners read the new state.
                DragStateChanged?.Invoke(this, EventArgs.Empty);

                // From here each rendering tick recomputes the position until the release removes
                // this subscription.
                _compositionTarget.Rendering += HandleCompositionTargetRendering;
            }
        }

        /// <summary>
        /// Ends the drag for a left-button release; the stored window position is cleared even when
        /// no axis allows dragging.
        /// </summary>
        private void ElementForDragging_MouseLeftButtonUp(object sender, Avalonia.Input.PointerReleasedEventArgs e)
        {
            if (e.InitialPressMouseButton != MouseButton.Left)
            {
                return;
            }

            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.DragCursor);

                IsDragging = false;

                ElementForDragging?.ReleasePointerCapture(e.Pointer);

                DragStateChanged?.Invoke(this, EventArgs.Empty);

                _compositionTarget.Rendering -= HandleCompositionTargetRendering;
            }

            // Clearing it makes the next drag wait for a fresh pointer move instead of jumping to
            // a stale position.
            _parentWindowMousePosition = default;
        }

        private void ElementForDragging_MouseEnter(object sender, Avalonia.Input.PointerEventArgs e)
        {
            if (AllowDragOnXAxis || AllowDragOnYAxis)
            {
                SetCursor(CustomCursors.DragCursor);
            }
        }

        /// <summary>
        /// Only records the pointer; the actual move happens on the next rendering tick, so many
        /// moves between frames cost one update.
        /// </summary>
        private void AssociatedObject_MouseMove(object sender, Avalonia.Input.PointerEventArgs e)
        {
            if (IsDragging)
            {
                _parentWindowMousePosition = e.GetPosition(null);
            }
        }

        /// <summary>
        /// Per-frame drag step: a disallowed axis keeps its current offset, and a window position
        /// equal to default, including the point (0,0), is skipped.
        /// </summary>
        private void HandleCompositionTargetRendering(object sender, TimeSpan e)
        {
            if (IsDragging)
            {
                if (_parentWindowMousePosition != default)
                {
                    TargetPositionProvider ??= new RelativeToParentPositionProvider(AssociatedObject);
                    var targetPosition = TargetPositionProvider.GetTargetPosition(_parentWindowMousePosition);

                    // Target minus the grab point keeps the grabbed spot under the pointer; e.g.
                    // target 300 and click 40 give an offset of 260.
                    var x = (AllowDragOnXAxis) ? (targetPosition.X - _clickPosition.X) : (XOffset);
                    var y = (AllowDragOnYAxis) ? (targetPosition.Y - _clickPosition.Y) : (YOffset);

                    // Square centred on the attach point; with XAttach 100, YAttach 50 and
                    // DetachOffset 20 it spans 80 to 120 and 30 to 70.
                    var detachBounds = new Rect(XAttach - DetachOffset, YAttach - DetachOffset, DetachOffset * 2, DetachOffset * 2);

                    // In the example, a candidate of (110, 60) falls inside and stays snapped at
                    // (100, 50), while (125, 60) falls outside, clears IsAttached and moves
                    // freely.
                    if (IsAttached && detachBounds.Contains(new Point(x, y)))
                    {
                        SetPosition(XAttach, YAttach);
                    }
                    else
                    {
                        IsAttached = false;
                        SetPosition(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps XOffset and YOffset equal to the transform for every change, whether immediate or
        /// animated.
        /// </summary>
        private void HandleTargetTransformChanged(object sender, EventArgs e)
        {
            XOffset = _targetTransform.X;
            YOffset = _targetTransform.Y;
        }

        /// <summary>
        /// Moves the press, release and enter subscriptions onto the element now set.
        /// </summary>
        private static void HandleElementForDraggingPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior.DetachEventHandlersToElementForDragging();
            behavior.AttachEventHandlersToElementForDragging();
        }

        private static void HandleAnimationKeyTimePropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            behavior._xAnimation.Duration = (TimeSpan) e.NewValue;
            behavior._yAnimation.Duration = (TimeSpan) e.NewValue;
        }

        /// <summary>
        /// While attached, a new attach X moves the control at once, without animation and without
        /// raising PositionChanged.
        /// </summary>
        private static void HandleXAttachPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
            {
                behavior.SetXOffset(behavior.XAttach);
            }
        }

        private static void HandleYAttachPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
            {
                behavior.SetYOffset(behavior.YAttach);
            }
        }

        /// <summary>
        /// Setting IsAttached to true snaps both axes to the attach point immediately; setting it
        /// to false leaves the position where it is.
        /// </summary>
        private static void HandleIsAttachedPropertyChanged(RepositionBehavior behavior, AvaloniaPropertyChangedEventArgs e)
        {
            if (behavior.IsAttached)
            {
                behavior.SetXOffset(behavior.XAttach);
                behavior.SetYOffset(behavior.YAttach);
            }
        }
    }
}
