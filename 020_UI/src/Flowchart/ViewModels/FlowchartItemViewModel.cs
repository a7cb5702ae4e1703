using System.Reactive;
using ReactiveUI;
using UI.Flowchart.Models;

namespace UI.Flowchart.ViewModels;

/// <summary>
/// Anything placed on the flowchart canvas: nodes, arrows and connectors. It is activated while it
/// is in <see cref="FlowchartViewModel.Items"/>.
/// </summary>
public abstract class FlowchartItemViewModel : ReactiveObject, IActivatableViewModel
{
    private bool _isDisplayed;
    private bool _isVisible = true;
    private bool _isSelected;
    private bool _isDraggingOverContainer;
    private int _zIndex;

    protected FlowchartItemViewModel(FlowchartViewModel flowchart)
    {
        Flowchart = flowchart;
        Activator = new ViewModelActivator();
        // The argument is "Ctrl held": it adds the item to the selection instead of replacing it.
        SelectCommand = ReactiveCommand.Create<bool>(addToSelection =>
        {
            if (!addToSelection)
                Flowchart.DeselectAllExceptOneItem(this);

            Select();
        });
    }

    public event EventHandler<BoundsChangedEventArgs>? BoundsChanged;

    public ViewModelActivator Activator { get; }

    public FlowchartViewModel Flowchart { get; }

    /// <summary>Whether the item is shown at all (a go-to node or a child of a collapsed container is not).</summary>
    public virtual bool Display => true;

    /// <summary>Set by the view while a visual realizes the item.</summary>
    public bool IsDisplayed
    {
        get => _isDisplayed;
        set => this.RaiseAndSetIfChanged(ref _isDisplayed, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        private set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public bool IsDraggingOverContainer
    {
        get => _isDraggingOverContainer;
        set => this.RaiseAndSetIfChanged(ref _isDraggingOverContainer, value);
    }

    /// <summary>An item added with high priority is realized before the others, e.g. an arrow being drawn.</summary>
    public bool HighDisplayPriorityOnAddition { get; set; }

    public int ZIndex
    {
        get => _zIndex;
        set => this.RaiseAndSetIfChanged(ref _zIndex, value);
    }

    public ReactiveCommand<bool, Unit> SelectCommand { get; }

    public void Select() => IsSelected = true;

    public void Deselect() => IsSelected = false;

    public abstract void AddToPosition(float dx, float dy);

    /// <summary>The item's bounds on the canvas, moved by the given offsets.</summary>
    public abstract RectangleBounds GetBounds(float xOffset = 0, float yOffset = 0);

    protected void RaiseBoundsChanged(BoundsChangedEventArgs e) => BoundsChanged?.Invoke(this, e);
}
