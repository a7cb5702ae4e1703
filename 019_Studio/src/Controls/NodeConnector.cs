/*
 * Draws a connection point on a flowchart node, turns its template root to face the side named by
 * its view model, and sets pseudo-classes from the parent node's step so styles can vary by
 * activity kind. Pointer handlers are hooked on activation and unhooked on deactivation. They copy
 * a pressed flag into both the view model and a styled property, capture the pointer on press, and
 * start connection creation once a left-button drag moves far enough from the control's centre.
 * Rotation is refreshed when the template is applied, when the view model's Side changes, and on
 * sync, while pseudo-classes are refreshed only on sync.
 */
using System.ComponentModel;
using System.Numerics;
using System.Reactive.Disposables;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;
using AvaloniaEdit.Utils;
using BR.BaseActivities;
using BR.Core.Base;
using BR.Logic;
using Studio.Behaviors;
using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors;
using UI.Flowchart.ViewModels.Connectors.NodeConnectors.Conditional;

namespace Studio.Controls;

[TemplatePart(RootGridPartName, typeof(Grid))]
[PseudoClasses(
    PcActivityTypeLoop,
    PcActivityTypeCondition,
    PcActivityTypeIfTrue,
    PcActivityTypeElseIf,
    PcActivityTypeIfFalse,
    PcActivityTypeSwitch,
    PcActivityTypeCase,
    PcActivityTypeDefaultCase,
    PcGoToConditionTrue,
    PcGoToConditionFalse,
    PcInternalHeaderConnector)]
public sealed class NodeConnector : Connector<NodeConnectorViewModel>
{
    /// <summary>
    /// Compared against the straight-line distance from the control's centre to the pointer, in the
    /// control's own coordinates.
    /// </summary>
    private const float MinDragDistanceForConnectionCreation = 20;
    
    /// <summary>
    /// Name of the template element that UpdateRotation rotates; if the template lacks it, rotation
    /// is skipped.
    /// </summary>
    private const string RootGridPartName = "PART_RootGrid";
    
    /// <summary>
    /// Pseudo-class names toggled by UpdateStylePseudoClasses; each must also appear in the
    /// PseudoClasses attribute above for styles to target it.
    /// </summary>
    private const string PcActivityTypeLoop = ":activity-type-loop";
    private const string PcActivityTypeCondition = ":activity-type-condition";
    private const string PcActivityTypeIfTrue = ":activity-type-if-true";
    private const string PcActivityTypeElseIf = ":activity-type-else-if";
    private const string PcActivityTypeIfFalse = ":activity-type-if-false";
    private const string PcActivityTypeSwitch = ":activity-type-switch";
    private const string PcActivityTypeCase = ":activity-type-case";
    private const string PcActivityTypeDefaultCase = ":activity-type-default-case";
    
    private const string PcGoToConditionTrue = ":go-to-condition-true";
    private const string PcGoToConditionFalse = ":go-to-condition-false";
    
    private const string PcInternalHeaderConnector = ":internal-header-connector";
    
    public static readonly StyledProperty<double> StrokeThicknessProperty
        = AvaloniaProperty.Register<NodeConnector, double>(nameof(StrokeThickness), 0);
    
    /// <summary>
    /// Mirrors the view model's pressed flag so the template can style the pressed state.
    /// </summary>
    public static readonly StyledProperty<bool> IsMouseDownProperty
        = AvaloniaProperty.Register<NodeConnector, bool>(nameof(IsMouseDown), false);
    
    private Grid _rootGrid;

    
    #region Forms Properties

    public double StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }
    
    public bool IsMouseDown
    {
        get => GetValue(IsMouseDownProperty);
        set => SetValue(IsMouseDownProperty, value);
    }

    public override RepositionBehavior RepositionBehavior => _repositionBehavior;

    private readonly RepositionBehavior _repositionBehavior;

    #endregion

    #region Constructors

    public NodeConnector()
    {
        // Both drag axes are turned off here, and the instance is exposed through the
        // RepositionBehavior override.
        _repositionBehavior = new RepositionBehavior
        {
            // Allow an endless negative offset if possible.
            MinXOffset = double.NegativeInfinity, 
            MinYOffset = double.NegativeInfinity, 
            AllowDragOnXAxis = false,
            AllowDragOnYAxis = false,
            ElementForDragging = this,
            IsAttached = false
        };
        
        // Registering the behavior in the control's interaction collection is what associates it
        // with this control.
        Interaction.GetBehaviors(this).Add(_repositionBehavior);
    }

    #endregion

    #region FormsMethods

    /// <summary>
    /// Subscriptions made here must be matched by removals in OnDeactivate so that a deactivated
    /// connector keeps no handlers.
    /// </summary>
    private protected override void OnActivate(CompositeDisposable d)
    {
        base.OnActivate(d);
        
        PointerMoved += HandleMouseMove;
        PointerPressed += HandleMouseLeftButtonDown;
        PointerReleased += HandleMouseLeftButtonUp;
        PointerExited += HandleMouseLeave;
    }

    private protected override void OnDeactivate()
    {
        base.OnDeactivate();
        
        PointerMoved -= HandleMouseMove;
        PointerPressed -= HandleMouseLeftButtonDown;
        PointerReleased -= HandleMouseLeftButtonUp;
        PointerExited -= HandleMouseLeave;
    }

    private protected override void FindTemplateParts(TemplateAppliedEventArgs e)
    {
        base.FindTemplateParts(e);
        // Find yields null when the part is missing, and UpdateRotation then returns without
        // changes.
        _rootGrid = e.NameScope.Find<Grid>(RootGridPartName);
        UpdateRotation();
    }

    private protected override void ViewModelPropertyChanged(NodeConnectorViewModel viewModel, PropertyChangedEventArgs e)
    {
        base.ViewModelPropertyChanged(viewModel, e);
        
        // Only Side changes trigger a refresh here; pseudo-classes wait for the next sync.
        if (e.PropertyName == nameof(NodeConnectorViewModel.Side))
        {
            UpdateRotation();
        }
    }
    
    private protected override void SyncPropertiesWithViewModel(NodeConnectorViewModel viewModel)
    {
        base.SyncPropertiesWithViewModel(viewModel);
        
        UpdateRotation();
        UpdateStylePseudoClasses();
    }
    
    #endregion
    
    #region Private Methods

    /// <summary>
    /// A move only counts while the left button is held, so hovering never starts a connection.
    /// </summary>
    private void HandleMouseMove(object sender, PointerEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        
        if (point.Properties.IsLeftButtonPressed)
        {
            // Example: for a 40×40 control the centre is (20,20); a pointer at (35,35) is about
            // 21.2 away, which exceeds 20 and starts creation.
            if (Vector2.Distance(new Vector2((float) Bounds.Width / 2, (float) Bounds.Height / 2),
                new Vector2((float) point.Position.X, (float) point.Position.Y)) > MinDragDistanceForConnectionCreation)
            {
                // Capture is released before the command runs, so later pointer events can reach
                // other elements during connection creation.
                this.ReleasePointerCapture(e.Pointer);
                ViewModel?.BeginConnectionCreationCommand.Execute(default);
            }
        }
    }

    private void HandleMouseLeftButtonDown(object sender, PointerPressedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        ViewModel.IsMouseDown = true;
        IsMouseDown = true;
        // Capture keeps move and release events coming to this control even when the pointer
        // leaves its bounds.
        this.CapturePointer(e.Pointer);
    }

    private void HandleMouseLeftButtonUp(object sender, PointerReleasedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        ViewModel.IsMouseDown = false;
        IsMouseDown = false;
        this.ReleasePointerCapture(e.Pointer);
    }
    
    /// <summary>
    /// Leaving clears the pressed flags but does not release pointer capture.
    /// </summary>
    private void HandleMouseLeave(object sender, PointerEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }

        ViewModel.IsMouseDown = false;
        IsMouseDown = false;
    }

    /// <summary>
    /// The template is drawn facing Top (no rotation); Left turns it by -90, Right by 90 and Bottom
    /// by 180 degrees. A Side outside these four leaves the previous transform in place.
    /// </summary>
    private void UpdateRotation()
    {
        if (_rootGrid == null || ViewModel == null)
        {
            return;
        }

        // Rotating about the grid's centre turns it in place instead of swinging it around its
        // top-left corner.
        _rootGrid.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);

        switch (ViewModel.Side)
        {
            case NodeSide.Left:
                _rootGrid.RenderTransform = new RotateTransform(-90);
                break;
            case NodeSide.Bottom:
                _rootGrid.RenderTransform = new RotateTransform(180);
                break;
            case NodeSide.Right:
                _rootGrid.RenderTransform = new RotateTransform(90);
                break;
            case NodeSide.Top:
                _rootGrid.RenderTransform = new RotateTransform(0);
                break;
        }
    }
    
    private void UpdateStylePseudoClasses()
    {
        // With no view model, nodeStep is null and every activity-type class is cleared. Steps
        // that are not ExecutableStep make every ActivityType comparison false.
        var nodeStep = ViewModel?.ParentNode.Step;
        var executableStep = nodeStep as ExecutableStep;
        
        PseudoClasses.Set(PcActivityTypeLoop, nodeStep != null && nodeStep.IsLoop);
        PseudoClasses.Set(PcActivityTypeCondition, executableStep?.ActivityType == typeof(If));
        PseudoClasses.Set(PcActivityTypeIfTrue, executableStep?.ActivityType == typeof(IfTrue));
        PseudoClasses.Set(PcActivityTypeElseIf, executableStep?.ActivityType == typeof(ElseIf));
        PseudoClasses.Set(PcActivityTypeIfFalse, executableStep?.ActivityType == typeof(IfFalse));
        PseudoClasses.Set(PcActivityTypeSwitch, executableStep?.ActivityType == typeof(Switch));
        PseudoClasses.Set(PcActivityTypeCase, executableStep?.ActivityType == typeof(Case));
        PseudoClasses.Set(PcActivityTypeDefaultCase, executableStep?.ActivityType == typeof(DefaultCase));
        // Both go-to classes need a ConditionalGoTo step; the connector's view model type then
        // picks one, so any connector other than the true one gets the false class.
        PseudoClasses.Set(PcGoToConditionTrue, executableStep?.ActivityType == typeof(ConditionalGoTo) && ViewModel is GoToConditionTrueConnectorViewModel);
        PseudoClasses.Set(PcGoToConditionFalse, executableStep?.ActivityType == typeof(ConditionalGoTo) && ViewModel is not GoToConditionTrueConnectorViewModel);
        // Set from the view model's type alone, whatever the step is.
        PseudoClasses.Set(PcInternalHeaderConnector, ViewModel is InternalContainerHeaderConnectorViewModel);
    }
    
    #endregion
}
