using System.Reactive.Disposables;
using BR.Logic;
using ReactiveUI;
using UI.Flowchart.Services.ArrowsGenerators;
using UI.Flowchart.Services.StepNodes;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace UI.Flowchart.ViewModels.StepNodes;

/// <summary>
/// A step's box that holds no other box. The user resizes it within the flowchart settings' limits,
/// and its size is kept in the step.
/// </summary>
public class SingleNodeViewModel : NodeViewModel
{
    /// <summary>The height a box takes before the view measures it.</summary>
    internal const float InitialHeight = 80;

    private bool _isResizing;

    public SingleNodeViewModel(ContainerNodeViewModel parentContainerNode, AbstractStep step, FlowchartViewModel flowchart)
        : base(parentContainerNode, step, flowchart)
    {
        SetSizeCore(
            Math.Clamp(step?.WidthOnFlowchart ?? (float)flowchart.Settings.StepInitialWidth, MinWidth, MaxWidth),
            Math.Max(step?.HeightOnFlowchart ?? InitialHeight, MinHeight));

        var sizeSynchronizationService = new SizeSynchronizationService(this);
        this.WhenActivated(d =>
        {
            if (SavesPositionToStep)
                sizeSynchronizationService.Activate(d);
        });
    }

    public bool HasSize => Width > 0 && Height > 0;

    public bool IsResizing
    {
        get => _isResizing;
        set => this.RaiseAndSetIfChanged(ref _isResizing, value);
    }

    public float MinWidth => (float)FlowchartSettings.StepMinWidth;

    public float MaxWidth => (float)FlowchartSettings.StepMaxWidth;

    public float MinHeight => (float)FlowchartSettings.StepMinHeight;

    public float MaxHeight => float.PositiveInfinity;

    /// <summary>Moves and resizes the box at once (a corner thumb drag); its container grows to fit.</summary>
    public void SetBounds(float x, float y, float width, float height)
    {
        SetPosition(x, y);
        SetSize(width, height);
    }

    public void SetSize(float width, float height)
    {
        SetSizeCore(Math.Clamp(width, MinWidth, MaxWidth), Math.Clamp(height, MinHeight, MaxHeight));
        ParentContainerNode?.UpdateSize(true);
    }

    private protected override INodeArrowsGenerator? InitArrowsGenerator() => new SingleNodeArrowsGenerator(this);
}
