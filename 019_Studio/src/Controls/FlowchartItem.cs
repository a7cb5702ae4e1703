/*
 * Serves as the base for the controls drawn on the flowchart. It binds one FlowchartItemViewModel
 * of type T and follows virtualization: SetRealizedState attaches a view model and
 * SetVirtualizedState detaches it. Realizing pushes visibility, z-order and selection onto the
 * control once the template exists, and subscribes to the view model's property and bounds events,
 * whose handlers run on the UI thread. Template application and Loaded both try Activate, which
 * runs only after the template exists and once until Unloaded disposes the subclass bindings. A
 * left click released where it was pressed runs the view model's select command.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Studio.Behaviors;
using UI.Flowchart.ViewModels;
using ReactiveUI;
using UI.Flowchart.Models;

namespace Studio.Controls;

[PseudoClasses(PcSelected)]
public abstract class FlowchartItem<T> : TemplatedControl, IFlowchartItem where T : FlowchartItemViewModel
{
    private const string PcSelected = ":selected";
    
    public static readonly StyledProperty<T?> ViewModelProperty =
        AvaloniaProperty.Register<FlowchartItem<T>, T?>(nameof(ViewModel));
    
    public static readonly StyledProperty<bool> IsDragOverProperty =
        AvaloniaProperty.Register<FlowchartItem<T>, bool>(nameof(IsDragOver));
    
    /// <summary>
    /// This is the first Flowchart ancestor, found when the template is applied; a click moves
    /// focus to it.
    /// </summary>
    protected Flowchart? _flowchart;
    /// <summary>
    /// This holds the subscriptions that subclasses add in OnActivate, and Deactivate disposes
    /// them.
    /// </summary>
    protected CompositeDisposable? _bindingsDisposable;
    private protected bool _isTemplateApplied;
    private protected bool _isActivated;
    /// <summary>
    /// The screen position of the last press, which the release compares against to tell a click
    /// from a drag.
    /// </summary>
    private Point _mouseDownPos;
    
    // Store the virtualization state and previous view model for disposal tracking
    private VirtualizationState _virtualizationState;
    /// <summary>
    /// The view model held before the last state change; it is kept even after ViewModel becomes
    /// null.
    /// </summary>
    private FlowchartItemViewModel? _previousViewModel;

    protected FlowchartItem()
    {
        Focusable = true;
        
        Loaded += HandleLoaded;
        Unloaded += HandleUnloaded;

        PointerPressed += HandleMouseDown;
        PointerReleased += HandleMouseLeftButtonUp;
    }

    public T? ViewModel
    {
        get => GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    
    public bool IsDragOver
    {
        get => GetValue(IsDragOverProperty);
        set => SetValue(IsDragOverProperty, value);
    }

    #region IFlowchartItem Contract

    public FlowchartItemViewModel? CurrentViewModel => ViewModel;

    public FlowchartItemViewModel? PreviousViewModel => _previousViewModel;

    public virtual RepositionBehavior? RepositionBehavior => null;

    /// <summary>
    /// A repeat call while realized does nothing, even if it passes a different view model.
    /// </summary>
    public void SetRealizedState(FlowchartItemViewModel newViewModel)
    {
        if (_virtualizationState == VirtualizationState.Realized)
        {
            return;
        }

        _virtualizationState = VirtualizationState.Realized;
        _previousViewModel = ViewModel;
        
        DataContext = newViewModel;
        // The cast throws if newViewModel is not a T.
        ViewModel = (T)newViewModel;
        ViewModel.IsDisplayed = true;
        OnRealized(ViewModel);
    }

    public void SetVirtualizedState()
    {
        if (_virtualizationState == VirtualizationState.Virtualized)
        {
            return;
        }

        _virtualizationState = VirtualizationState.Virtualized;
        // The previous view model is recorded and the state flips even when there is no view model
        // to detach.
        _previousViewModel = ViewModel;
        
        if (ViewModel is null)
        {
            return;
        }
        
        ViewModel.IsDisplayed = false;
        OnVirtualized(ViewModel);
        
        // The view model is cleared only after OnVirtualized, which still needs it to unsubscribe.
        DataContext = null;
        ViewModel = null;
    }
    
    #endregion

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        
        // First throws when there is no Flowchart ancestor, so these controls must sit inside one.
        _flowchart = this.GetVisualAncestors().OfType<Flowchart>().First();
        
        FindTemplateParts(e);
        // The flag is set after the parts are found, so OnRealized syncs only into a complete
        // template.
        _isTemplateApplied = true;
        
        // A view model realized before the template existed was not synced then, so it is synced
        // here.
        if (ViewModel is not null)
        {
            SyncPropertiesWithViewModel(ViewModel);
        }

        // Loaded may fire before the template is applied, and then its Activate call returns
        // early; this call catches up.
        Activate();
    }

    private protected virtual void FindTemplateParts(TemplateAppliedEventArgs e)
    {
    }

    private protected virtual void OnActivate(CompositeDisposable d)
    {
    }
    
    private protected virtual void OnDeactivate()
    {
    }
    
    private protected virtual void OnRealized(T viewModel)
    {
        if (_isTemplateApplied)
        {
            SyncPropertiesWithViewModel(viewModel);
        }

        // This only ever turns the control visible; a hidden view model leaves IsVisible as the
        // sync or OnVirtualized set it.
        if (viewModel.IsVisible)
        {
            IsVisible = true;
        }
        
        // This restores the hit testing that OnVirtualized turned off.
        IsHitTestVisible = true;

        viewModel.PropertyChanged += HandleViewModelPropertyChanged;
        viewModel.BoundsChanged += HandleViewModelBoundsChanged;
    }

    private protected virtual void OnVirtualized(T viewModel)
    {
        IsVisible = false;
        IsHitTestVisible = false;

        viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
        viewModel.BoundsChanged -= HandleViewModelBoundsChanged;
    }

    private protected virtual void ViewModelPropertyChanged(T viewModel, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FlowchartItemViewModel.IsVisible))
        {
            IsVisible = viewModel.IsVisible;
        }
        
        if (e.PropertyName == nameof(FlowchartItemViewModel.ZIndex))
        {
            ZIndex = viewModel.ZIndex;
        }

        if (e.PropertyName == nameof(FlowchartItemViewModel.IsSelected))
        {
            PseudoClasses.Set(PcSelected, viewModel.IsSelected);
        }
    }

    private protected virtual void UpdateBounds(T viewModel, BoundsChangedEventArgs e)
    {
    }

    private protected virtual void SyncPropertiesWithViewModel(T viewModel)
    {
        IsVisible = viewModel.IsVisible;
        ZIndex = viewModel.ZIndex;
        PseudoClasses.Set(PcSelected, viewModel.IsSelected);
    }
    
    private void Activate()
    {
        // The guard stops a second activation that would make a fresh disposable and leak the
        // first.
        if (!_isTemplateApplied || _isActivated)
        {
            return;
        }

        _bindingsDisposable = new CompositeDisposable();
        
        OnActivate(_bindingsDisposable);
        
        _isActivated = true;
    }

    private void Deactivate()
    {
        _bindingsDisposable?.Dispose();
        
        OnDeactivate();
        
        // Activate always makes a new CompositeDisposable, so the disposed one is never reused.
        _isActivated = false;
    }

    #region Event handlers
    
    private void HandleLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Activate();
    }

    private void HandleUnloaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Deactivate();
    }

    private void HandleMouseDown(object? sender, PointerPressedEventArgs e)
    {
        // Screen coordinates are compared rather than local ones, since dragging moves the item
        // with the pointer and could leave the local position unchanged.
        _mouseDownPos = this.PointToScreen(e.GetPosition(this)).ToPoint(1.0);
    }

    private async void HandleMouseLeftButtonUp(object? sender, PointerReleasedEventArgs e)
    {
        // Equality is exact, so any movement between press and release, even one pixel, means no
        // selection.
        if (e.InitialPressMouseButton == MouseButton.Left &&
            ViewModel is not null &&
            _mouseDownPos == this.PointToScreen(e.GetPosition(this)).ToPoint(1.0))
        {
            // A comment's text box that a double click has just focused keeps the focus.
            if (!IsKeyboardFocusWithin)
            {
                _flowchart?.Focus();
            }

            // The flag is true only when Control is the only modifier held.
            var d = ViewModel.SelectCommand.Execute(e.KeyModifiers == KeyModifiers.Control)
                .GetAwaiter();
            await d;
        }
    }
    
    private void HandleViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The handler is always posted, even from the UI thread, so it runs after the current
        // notification returns.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // The item may have been virtualized between posting and running, which leaves
            // ViewModel null.
            if (ViewModel is null)
            {
                return;
            }

            ViewModelPropertyChanged(ViewModel, e);
        });
    }
    
    private void HandleViewModelBoundsChanged(object? sender, BoundsChangedEventArgs e)
    {
        // On the UI thread the bounds update runs at once; from other threads it is posted.
        if (Dispatcher.UIThread.CheckAccess())
        {
            if (ViewModel is null)
            {
                return;
            }

            UpdateBounds(ViewModel, e);
        }
        else
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                if (ViewModel is null)
                {
                    return;
                }

                UpdateBounds(ViewModel, e);
            });
        }
    }
    
    #endregion
}
