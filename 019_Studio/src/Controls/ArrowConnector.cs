/*
 * Lets the user drag an arrow connector on a flowchart canvas. A left-button press starts a drag,
 * pointer moves store the window-relative position, and a per-frame callback from
 * CompositionTargetEx turns that position into a target position and sends it to the view model's
 * MoveOnDragCommand. A left-button release ends the drag and stops the frame callbacks. Pointer
 * handlers are attached in OnActivate and removed in OnDeactivate, and the view model arrow's
 * IsSelected is mirrored as the :arrow-selected pseudo-class.
 */
using System;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using AvaloniaEdit.Utils;
using Avalonia.Controls.Metadata;
using Avalonia.Xaml.Interactivity;
using ReactiveUI;
using Studio.Behaviors;
using UI.Flowchart.ViewModels.Connectors;

namespace Studio.Controls
{
    [PseudoClasses(PcArrowSelected)]
    public sealed class ArrowConnector : Connector<ArrowConnectorViewModel>
    {
        private const string PcArrowSelected = ":arrow-selected";

        private readonly RepositionBehavior _repositionBehavior;
        private readonly CompositionTargetEx _compositionTarget;
        private Point _parentWindowMousePosition;
        
        public ArrowConnector()
        {
            // Both drag axes are turned off and the cursor is left alone, so during a drag the
            // position is pushed through the view model command instead of the behavior.
            // Negative-infinity minimums remove any lower bound on the offset.
            _repositionBehavior = new RepositionBehavior
            {
                MinXOffset = double.NegativeInfinity,
                MinYOffset = double.NegativeInfinity,
                AllowDragOnXAxis = false,
                AllowDragOnYAxis = false,
                ElementForDragging = this,
                DetachOffset = 15,
                ChangeCursor = false
            };

            Interaction.GetBehaviors(this).Add(_repositionBehavior);
            _compositionTarget = new CompositionTargetEx();
        }

        public override RepositionBehavior RepositionBehavior => _repositionBehavior;
        
        /// <summary>
        /// Does nothing unless a view model and the flowchart's ScrollDragZoomPanel exist. Canvas
        /// shifting is switched off for the duration of the drag, and the frame subscription drives
        /// movement until EndDrag.
        /// </summary>
        internal void StartDrag()
        {
            if (ViewModel is null || _flowchart?.ScrollDragZoomPanel is null)
            {
                return;
            }

            ViewModel.IsDragging = true;
            _flowchart.ScrollDragZoomPanel.SetCanvasShiftMode(UI.Flowchart.Services.CanvasShiftDirection.ShiftDirections.None);
            _compositionTarget.Rendering += HandleCompositionTargetRendering;
        }

        /// <summary>
        /// Reverses StartDrag. Resetting the stored position to default makes the next drag skip
        /// frames until a fresh pointer move arrives, instead of jumping to a stale point.
        /// </summary>
        internal void EndDrag()
        {
            if (ViewModel is null || _flowchart?.ScrollDragZoomPanel is null)
            {
                return;
            }

            ViewModel.IsDragging = false;
            _flowchart.ScrollDragZoomPanel.SetCanvasShiftMode(UI.Flowchart.Services.CanvasShiftDirection.ShiftDirections.Default);
            _compositionTarget.Rendering -= HandleCompositionTargetRendering;
            _parentWindowMousePosition = default;
        }
        
        private protected override void OnActivate(System.Reactive.Disposables.CompositeDisposable d)
        {
            base.OnActivate(d);

            // The final true also delivers presses already marked handled by child elements, so a
            // drag can still start from inside the connector's content.
            AddHandler(PointerPressedEvent, HandlePreviewMouseDown, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble, true);
            PointerReleased += HandleMouseUp;
            PointerMoved += HandleMouseMove;
            SetPseudoClassesBindings(d);
            // This can be null when there is no flowchart. The frame handler then falls back to a
            // RelativeToParentPositionProvider.
            _repositionBehavior.TargetPositionProvider = _flowchart?.CanvasCursorPositionProvider;
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();
            
            RemoveHandler(PointerPressedEvent, HandlePreviewMouseDown);
            PointerReleased -= HandleMouseUp;
            PointerMoved -= HandleMouseMove;
        }

        private void SetPseudoClassesBindings(System.Reactive.Disposables.CompositeDisposable d)
        {
            // Each change of ViewModel.Arrow.IsSelected toggles the pseudo-class. The subscription
            // is disposed together with the activation's CompositeDisposable.
            System.ObservableExtensions.Subscribe(this.WhenAnyValue(x => x.ViewModel.Arrow.IsSelected), x =>
            {
                PseudoClasses.Set(PcArrowSelected, x);
            })
            .DisposeWith(d);
        }

        private void HandlePreviewMouseDown(object sender, PointerPressedEventArgs e)
        {
            // Only the left button starts a drag, but the pointer is captured for any button.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                StartDrag();
            }
            
            // to be able get action of up even outside of sub-tree
            this.CapturePointer(e.Pointer);
        }

        private void HandleMouseUp(object sender, PointerReleasedEventArgs e)
        {
            // On release, IsLeftButtonPressed already reports the new state, so false means the
            // left button has just gone up.
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                EndDrag();
            }
            
            this.ReleasePointerCapture(e.Pointer);
        }

        private void HandleMouseMove(object sender, PointerEventArgs e)
        {
            // A null relative element gives the position in top-level coordinates. The next
            // rendered frame reads it.
            _parentWindowMousePosition = e.GetPosition(null);
        }
        
        private async void HandleCompositionTargetRendering(object sender, TimeSpan e)
        {
            if (_flowchart is null || ViewModel is null || !ViewModel.IsDragging)
            {
                return;
            }

            // A default (0,0) point means no move has been recorded since the drag began.
            if (_parentWindowMousePosition == default)
            {
                return;
            }
            
            _repositionBehavior.TargetPositionProvider ??= new RelativeToParentPositionProvider(this);
            
            var newPosition = _repositionBehavior.TargetPositionProvider.GetTargetPosition(_parentWindowMousePosition);
            
            // The double coordinates are narrowed to a float Vector2 for the command.
            await ViewModel.MoveOnDragCommand.Execute(new Vector2((float)newPosition.X, (float)newPosition.Y));
        }
    }
}
