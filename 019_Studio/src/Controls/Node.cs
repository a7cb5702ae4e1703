/*
 * Abstract flowchart node control that keeps a draggable view on screen in step with its
 * NodeViewModel, in both directions. A RepositionBehavior attached in the constructor moves the
 * control: while a drag is under way its offsets are written to the view model, and view-model
 * position and bounds changes are pushed back through SetPosition. View-model property
 * notifications toggle style pseudo-classes, drag permissions and minimum offsets. OnActivate
 * subscribes to behavior events, flowchart property changes, the debug button and TopLevel key
 * events, and OnDeactivate removes each of them. Holding Ctrl when a drag starts marks the drag as
 * over a container, and a left-button release then sends a drop point to the view model's
 * DropCommand.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;
using BR.Logic;
using ReactiveUI;
using Studio.Behaviors;
using Studio.ViewModels;
using UI.Flowchart.Interfaces;
using UI.Flowchart.Models;
using UI.Flowchart.Services;
using UI.Flowchart.Services.CanvasShiftDirection;
using UI.Flowchart.ViewModels.StepNodes;

namespace Studio.Controls
{
    /// <summary>
    /// Represents an abstract base class for a node in a flowchart. Inherits from FlowchartItem.
    /// </summary>
    [PseudoClasses(PcStepExecuting,
        PcIsDraggingOverContainer,
        PcIsAnyConnectorAttachingToStep,
        PcIsEffectivelyEnabled,
        PcHasErrors,
        PcHasWarnings)]
    [TemplatePart(Name = DescriptionPresenterPartName, Type = typeof(ContentControl))]
    [TemplatePart(Name = DebugButtonPartName, Type = typeof(Button))]
    public abstract class Node<T> : FlowchartItem<T>, INode where T : NodeViewModel
    {
        #region Constants

        /// <summary>
        /// Pseudo-class names declared in the PseudoClasses attribute; styles select on them, and
        /// each is switched on or off from a view-model flag or the flowchart's executing step.
        /// </summary>
        private const string PcStepExecuting = ":step-executing";
        private const string PcIsDraggingOverContainer = ":is-dragging-over-container";
        private const string PcIsAnyConnectorAttachingToStep = ":is-any-connector-attaching-to-step";
        private const string PcIsEffectivelyEnabled = ":is-effectively-enabled";
        private const string PcHasErrors = ":has-errors";
        private const string PcHasWarnings = ":has-warnings";
        /// <summary>
        /// Template part names looked up in FindTemplateParts; a template may omit either part, in
        /// which case the matching field stays null and its features are skipped.
        /// </summary>
        private const string DescriptionPresenterPartName = "PART_DescriptionPresenter";
        private const string DebugButtonPartName = "PART_DebugButton";

        #endregion

        #region Static

        public static readonly StyledProperty<bool> IsResizingProperty =
            AvaloniaProperty.Register<Node<T>, bool>(nameof(IsResizing));

        /// <summary>
        /// Both nested-child properties copy view-model flags, filled in
        /// SyncPropertiesWithViewModel and refreshed on the matching PropertyChanged notification,
        /// so styles can bind to them.
        /// </summary>
        public static readonly StyledProperty<bool> IsAnyNestedChildHasBreakpointProperty =
            AvaloniaProperty.Register<Node<T>, bool>(nameof(IsAnyNestedChildHasBreakpoint));

        public static readonly StyledProperty<bool> IsAnyNestedChildHasErrorProperty =
            AvaloniaProperty.Register<Node<T>, bool>(nameof(IsAnyNestedChildHasError));

        #endregion

        #region Fields

        /// <summary>
        /// Private protected so derived nodes can reach the presenter; it is null until the
        /// template is applied or when the part is missing.
        /// </summary>
        private protected ContentControl? _descriptionPresenter;
        private Button? _debugButton;

        /// <summary>
        /// One behavior serves the node for its whole lifetime; it is created in the constructor
        /// and exposed through the RepositionBehavior override.
        /// </summary>
        private readonly RepositionBehavior _repositionBehavior;
        /// <summary>
        /// True only while the most recent key down was a Ctrl key; pressing Ctrl and then Shift
        /// sets it back to false, and any key up clears it.
        /// </summary>
        private bool _isCtrlKeyDown;
        /// <summary>
        /// Stored so OnDeactivate removes the key handlers from the same TopLevel they were added
        /// to.
        /// </summary>
        private TopLevel? _topLevel;

        #endregion

        #region Constructor

        private protected Node()
        {
            // Subscribed for the control's lifetime rather than per activation, so drops are
            // handled even outside the OnActivate/OnDeactivate pairing.
            PointerReleased += HandlePreviewMouseLeftButtonUp;

            // Negative infinity means no lower limit on either axis until the view model supplies
            // MinX and MinY; ChangeCursor is false, so the behavior leaves the cursor alone.
            _repositionBehavior = new RepositionBehavior
            {
                MinXOffset = double.NegativeInfinity,
                MinYOffset = double.NegativeInfinity,
                AllowDragOnXAxis = true,
                AllowDragOnYAxis = true,
                ElementForDragging = this,
                ChangeCursor = false
            };

            // Adding it to the Interaction behaviors collection attaches the behavior to this
            // control, which is also its ElementForDragging.
            Interaction.GetBehaviors(this).Add(_repositionBehavior);
        }

        #endregion

        #region Properties

        public override RepositionBehavior RepositionBehavior => _repositionBehavior;

        /// <summary>
        /// Gets or sets a value indicating whether the node is being resized.
        /// </summary>
        public bool IsResizing
        {
            get => GetValue(IsResizingProperty);
            set => SetValue(IsResizingProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether any nested child has a breakpoint.
        /// </summary>
        public bool IsAnyNestedChildHasBreakpoint
        {
            get => GetValue(IsAnyNestedChildHasBreakpointProperty);
            set => SetValue(IsAnyNestedChildHasBreakpointProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether any nested child has an error.
        /// </summary>
        public bool IsAnyNestedChildHasError
        {
            get => GetValue(IsAnyNestedChildHasErrorProperty);
            set => SetValue(IsAnyNestedChildHasErrorProperty, value);
        }

        #endregion

        /// <summary>
        /// Adds a value to the position of the node.
        /// </summary>
        /// <param name="value">The value to be added to the position.</param>
        public void AddToPosition(Vector2 value)
        {
            // The view model sees this shift only through PositionChanged, and
            // HandleRepositionBehaviorPositionChanged forwards positions only while a drag is
            // under way.
            RepositionBehavior.AddToPosition(value);
        }

        private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
        {
            // The base parts are resolved first; this override then adds the two node-specific
            // parts.
            base.FindTemplateParts(e);

            _descriptionPresenter = e.NameScope.Find<ContentControl>(DescriptionPresenterPartName);
            _debugButton = e.NameScope.Find<Button>(DebugButtonPartName);
        }

        /// <summary>
        /// Activates the node and performs the necessary initialization tasks.
        /// </summary>
        /// <param name="d">The CompositeDisposable that tracks the disposable objects associated with the node's view model.</param>
        private protected override void OnActivate(System.Reactive.Disposables.CompositeDisposable d)
        {
            base.OnActivate(d);

            // Every subscription made here has a matching removal in OnDeactivate, so an
            // activate/deactivate pair leaves no handlers behind.
            _repositionBehavior.PositionChanged += HandleRepositionBehaviorPositionChanged;
            _repositionBehavior.DragStateChanged += HandleRepositionBehaviorDragStateChanged;

            if (_flowchart is not null)
            {
                _flowchart.PropertyChanged += HandleFlowchartPropertyChanged;
            }

            if (_debugButton is not null)
            {
                _debugButton.Click += HandleDebugButtonClick;
            }

            // Registered on TopLevel with handledEventsToo set to true, so Ctrl is seen even when
            // a focused child marks the key event handled.
            _topLevel = TopLevel.GetTopLevel(this);
            if (_topLevel is not null)
            {
                _topLevel.AddHandler(KeyDownEvent, HandleKeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
                _topLevel.AddHandler(KeyUpEvent, HandleKeyUp, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
            }

            // Null when there is no flowchart, which clears any provider set by an earlier
            // activation.
            _repositionBehavior.TargetPositionProvider = _flowchart?.CanvasCursorPositionProvider;
        }

        /// <summary>
        /// Deactivates the node.
        /// </summary>
        private protected override void OnDeactivate()
        {
            base.OnDeactivate();

            _repositionBehavior.PositionChanged -= HandleRepositionBehaviorPositionChanged;
            _repositionBehavior.DragStateChanged -= HandleRepositionBehaviorDragStateChanged;

            if (_flowchart is not null)
            {
                _flowchart.PropertyChanged -= HandleFlowchartPropertyChanged;
            }

            if (_debugButton is not null)
            {
                _debugButton.Click -= HandleDebugButtonClick;
            }

            if (_topLevel is not null)
            {
                _topLevel.RemoveHandler(KeyDownEvent, HandleKeyDown);
                _topLevel.RemoveHandler(KeyUpEvent, HandleKeyUp);
                // Cleared so the next OnActivate resolves the TopLevel afresh.
                _topLevel = null;
                // A Ctrl release is not seen while the node is not active.
                _isCtrlKeyDown = false;
            }
        }

        private protected override void ViewModelPropertyChanged(T viewModel, PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(viewModel, e);

            // Drag is allowed or blocked on both axes together; no view-model flag controls one
            // axis alone.
            if (e.PropertyName == nameof(NodeViewModel.AllowDrag))
            {
                RepositionBehavior.AllowDragOnXAxis = viewModel.AllowDrag;
                RepositionBehavior.AllowDragOnYAxis = viewModel.AllowDrag;
            }

            if (e.PropertyName == nameof(NodeViewModel.IsEffectivelyEnabled))
            {
                PseudoClasses.Set(PcIsEffectivelyEnabled, viewModel.IsEffectivelyEnabled);
            }

            if (e.PropertyName == nameof(NodeViewModel.HasErrors))
            {
                PseudoClasses.Set(PcHasErrors, viewModel.HasErrors);
            }

            if (e.PropertyName == nameof(NodeViewModel.HasWarnings))
            {
                PseudoClasses.Set(PcHasWarnings, viewModel.HasWarnings);
            }

            if (e.PropertyName == nameof(NodeViewModel.IsDraggingOverContainer))
            {
                PseudoClasses.Set(PcIsDraggingOverContainer, viewModel.IsDraggingOverContainer);
            }

            if (e.PropertyName == nameof(NodeViewModel.IsAnyConnectorAttachingToStep))
            {
                PseudoClasses.Set(PcIsAnyConnectorAttachingToStep, viewModel.IsAnyConnectorAttachingToStep);
            }

            // MinX and MinY become the behavior's lower offset limits as soon as they change.
            if (e.PropertyName == nameof(NodeViewModel.MinX))
            {
                RepositionBehavior.MinXOffset = viewModel.MinX;
            }

            if (e.PropertyName == nameof(NodeViewModel.MinY))
            {
                RepositionBehavior.MinYOffset = viewModel.MinY;
            }

            if (e.PropertyName == nameof(NodeViewModel.IsAnyNestedChildHasBreakpoint))
            {
                IsAnyNestedChildHasBreakpoint = viewModel.IsAnyNestedChildHasBreakpoint;
            }

            if (e.PropertyName == nameof(NodeViewModel.IsAnyNestedChildHasError))
            {
                IsAnyNestedChildHasError = viewModel.IsAnyNestedChildHasError;
            }
        }

        /// <summary>
        /// Only position changes are handled here; a size-only change leaves the behavior
        /// untouched. The limits are set before SetPosition so the position is applied with the
        /// current MinX and MinY.
        /// </summary>
        private protected override void UpdateBounds(T viewModel, BoundsChangedEventArgs e)
        {
            if (e.IsPositionChanged)
            {
                RepositionBehavior.MinXOffset = viewModel.MinX;
                RepositionBehavior.MinYOffset = viewModel.MinY;

                RepositionBehavior.SetPosition(viewModel.X, viewModel.Y);
            }
        }

        /// <summary>
        /// Full one-shot copy of view-model state into the behavior, pseudo-classes and properties.
        /// The step-executing pseudo-class is not set here; it changes only when the flowchart
        /// reports a new CurrentExecutingStepId.
        /// </summary>
        private protected override void SyncPropertiesWithViewModel(T viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);

            RepositionBehavior.MinXOffset = viewModel.MinX;
            RepositionBehavior.MinYOffset = viewModel.MinY;
            RepositionBehavior.SetPosition(viewModel.X, viewModel.Y);

            RepositionBehavior.AllowDragOnXAxis = viewModel.AllowDrag;
            RepositionBehavior.AllowDragOnYAxis = viewModel.AllowDrag;

            PseudoClasses.Set(PcIsEffectivelyEnabled, viewModel.IsEffectivelyEnabled);
            PseudoClasses.Set(PcHasErrors, viewModel.HasErrors);
            PseudoClasses.Set(PcHasWarnings, viewModel.HasWarnings);
            PseudoClasses.Set(PcIsDraggingOverContainer, viewModel.IsDraggingOverContainer);
            PseudoClasses.Set(PcIsAnyConnectorAttachingToStep, viewModel.IsAnyConnectorAttachingToStep);

            if (_descriptionPresenter is not null)
            {
                // The step object itself becomes the content, so what is shown depends on how the
                // presenter renders that object.
                _descriptionPresenter.Content = viewModel.Step;
            }

            IsAnyNestedChildHasBreakpoint = viewModel.IsAnyNestedChildHasBreakpoint;
            IsAnyNestedChildHasError = viewModel.IsAnyNestedChildHasError;
        }

        /// <summary>
        /// Virtual hook so derived nodes can replace the double-click action; the default toggles a
        /// breakpoint.
        /// </summary>
        private protected virtual void DoubleLeftMouseDown()
        {
            ToggleBreakpoint();
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the node.
        /// Detects double left mouse down on the element and then toggle breakpoint.
        /// </summary>
        private protected void HandlePreviewMouseDown(object sender, PointerPressedEventArgs e)
        {
            // All three conditions must hold: left button pressed, a click count of 2, and a
            // source that is not a Button, so a double click on a button inside the node does not
            // toggle a breakpoint.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && e.ClickCount == 2 &&
                e.Source is not Button)
            {
                DoubleLeftMouseDown();
            }
        }

        /// <summary>
        /// Handles the event when the reposition behavior position is changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleRepositionBehaviorPositionChanged(object? sender, EventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // Positions are written only during a drag, so SetPosition calls driven by the view
            // model are not written back to it. An XOffset of 120.5 becomes the float 120.5.
            if (_repositionBehavior.IsDragging)
            {
                ViewModel.SetPosition(
                    (float)_repositionBehavior.XOffset,
                    (float)_repositionBehavior.YOffset);
            }
        }

        /// <summary>
        /// Handles the event when the drag state of the reposition behavior is changed.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleRepositionBehaviorDragStateChanged(object? sender, EventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            var isDragging = _repositionBehavior.IsDragging;

            if (isDragging)
            {
                // Decided once when the drag starts. With AllowDragOverContainer true and Ctrl
                // held the flag becomes true, and releasing Ctrl mid-drag does not change it. When
                // the drag ends it is not cleared here but in DropOnFlowchart.
                ViewModel.IsDraggingOverContainer = ViewModel.AllowDragOverContainer && _isCtrlKeyDown;
            }

            // Set after IsDraggingOverContainer, so anything reacting to IsDragging already sees
            // the container flag for this drag.
            ViewModel.IsDragging = isDragging;

            if (isDragging)
            {
                // The scroll panel's shift mode is Corners for the length of a drag and goes back
                // to None when the drag ends; nothing happens if the flowchart or panel is null.
                _flowchart?.ScrollDragZoomPanel?.SetCanvasShiftMode(ShiftDirections.Corners);
            }
            else
            {
                _flowchart?.ScrollDragZoomPanel?.SetCanvasShiftMode(ShiftDirections
                    .None);
            }
        }

        /// <summary>
        /// Handles the PreviewMouseLeftButtonUp event of the node.
        /// If the left mouse button is released, calls the DropOnFlowchart method to drop the node onto the flowchart.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments containing information about the mouse button that released.</param>
        private void HandlePreviewMouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
        {
            // InitialPressMouseButton is the button that began the press, so only releases of a
            // left-button press go on to the drop logic.
            if (e.InitialPressMouseButton != MouseButton.Left)
            {
                return;
            }

            DropOnFlowchart(e);
        }

        private void HandleFlowchartPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // The property is matched by its name string, and a node without a step never changes
            // the pseudo-class.
            if (e.Property.Name == "CurrentExecutingStepId" && ViewModel?.Step is not null &&
                _flowchart is not null)
            {
                PseudoClasses.Set(PcStepExecuting, _flowchart.CurrentExecutingStepId == ViewModel.Step.Id);
            }
        }

        private void HandleDebugButtonClick(object? sender, RoutedEventArgs e)
        {
            if (ViewModel?.Step is not null)
            {
                // The node's step is the command parameter; nothing runs when there is no
                // flowchart or command.
                _flowchart?.StartByStepCommand?.Execute(ViewModel.Step);
            }
        }

        private void HandleKeyDown(object? sender, KeyEventArgs e)
        {
            // Any key that is not Ctrl resets the flag, so it reflects only the latest key down.
            _isCtrlKeyDown = e.Key is Key.LeftCtrl or Key.RightCtrl;
        }

        private void HandleKeyUp(object? sender, KeyEventArgs e)
        {
            // Any key release clears the flag, not only a Ctrl release.
            _isCtrlKeyDown = false;
        }

        /// <summary>
        /// Drops the node onto the flowchart if dragging over container.
        /// </summary>
        /// <param name="e">The <see cref="PointerReleasedEventArgs"/> instance containing the event data.</param>
        private void DropOnFlowchart(PointerReleasedEventArgs e)
        {
            // Returns early unless the drag was marked as over a container, so ordinary drags end
            // without a drop.
            if (ViewModel is null || !ViewModel.IsDraggingOverContainer)
            {
                return;
            }

            // Dragging is turned off in the view model before the drop command receives the point.
            ViewModel.IsDragging = false;

            // The pointer position is taken relative to this node and added to the view model's X
            // and Y. A node at (100, 50) with the pointer at (12, 8) inside it yields (112, 58).
            var parentPoint = e.GetPosition(this);

            // Observable.Return emits that single vector, and InvokeCommand passes it to
            // DropCommand on the view model.
            Observable
                .Return(new Vector2(ViewModel.X + (float)parentPoint.X, ViewModel.Y + (float)parentPoint.Y))
                .InvokeCommand(ViewModel, x => x.DropCommand);

            // Reset after the drop so the next drag starts without the container flag.
            ViewModel.IsDraggingOverContainer = false;
        }

        /// <summary>
        /// Toggles the breakpoint of the node.
        /// </summary>
        private void ToggleBreakpoint()
        {
            // Does nothing for a missing or unresolved step or for an unselected node; a double
            // click therefore toggles the breakpoint only on a node that is already selected.
            if (ViewModel?.Step is null || ViewModel.Step is UnresolvedStep || !ViewModel.IsSelected)
            {
                return;
            }

            // The command runs with a null parameter, so the node's own step is not passed to it.
            _flowchart?.ToggleBreakpointCommand?.Execute(null);
        }
    }
}
