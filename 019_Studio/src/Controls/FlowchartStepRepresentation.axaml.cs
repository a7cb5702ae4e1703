/*
 * Shows a step's Representation in a templated text block, with a tooltip text block as fallback,
 * and turns clicks on link text blocks in the caption into HyperlinkClick events. On template
 * application it follows the current Step's Representation changes, and on each change two
 * builders refill the main and tooltip blocks and report whether each came out empty. The tooltip
 * is opened by hand from pointer events on the parent Panel, only when the caption is empty and
 * the tooltip is not, and it closes while the pointer is pressed. Press and release on that panel
 * also catch link clicks that the link itself missed.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using BR.Logic;
using DynamicData.Binding;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace Studio.Controls;

[TemplatePart(TextBlockPartName, typeof(TextBlock))]
[TemplatePart(ToolTipTextBlockPartName, typeof(TextBlock))]
public sealed class FlowchartStepRepresentation : TemplatedControl
{
    public static readonly StyledProperty<AbstractStep?> StepProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, AbstractStep?>(nameof(Step));

    public static readonly StyledProperty<string?> RepresentationProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, string?>(nameof(Representation));

    /// <summary>
    /// Both flags default to true, so before the first Representation arrives the caption and the
    /// tooltip count as empty.
    /// </summary>
    public static readonly StyledProperty<bool> IsRepresentationEmptyProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, bool>(nameof(IsRepresentationEmpty), true);
    
    public static readonly StyledProperty<bool> IsToolTipEmptyProperty =
        AvaloniaProperty.Register<FlowchartStepRepresentation, bool>(nameof(IsToolTipEmpty), true);
    
    private const string TextBlockPartName = "PART_TextBlock";
    private const string ToolTipTextBlockPartName = "PART_ToolTipTextBlock";

    private TextBlock? _textBlock;
    private TextBlock? _toolTipTextBlock;

    /// <summary>
    /// This holds the subscription to the step's representation, which is replaced on each template
    /// application.
    /// </summary>
    private CompositeDisposable? _bindingsDisposables;

    private bool _isMouseDown;
    /// <summary>
    /// The link under the pointer at press time, which the release checks against.
    /// </summary>
    private TextBlock? _pressedLink;

    private readonly PropertyValuePairRepresentationBuilder _propertyValuePairRepresentationBuilder;
    private readonly ToolTipRepresentationBuilder _toolTipRepresentationBuilder;
    
    public FlowchartStepRepresentation()
    {
        _bindingsDisposables = new CompositeDisposable();
        
        // Both builders get this control and the same link callback, so a link in either text
        // block raises HyperlinkClick.
        _propertyValuePairRepresentationBuilder = new PropertyValuePairRepresentationBuilder(this, HandleHyperlinkClick);
        _toolTipRepresentationBuilder = new ToolTipRepresentationBuilder(this, HandleHyperlinkClick);
    }
    
    public AbstractStep? Step
    {
        get => GetValue(StepProperty);
        set => SetValue(StepProperty, value);
    }

    public string? Representation
    {
        get => GetValue(RepresentationProperty);
        set => SetValue(RepresentationProperty, value);
    }
    
    public bool IsRepresentationEmpty
    {
        get => GetValue(IsRepresentationEmptyProperty);
        private set => SetValue(IsRepresentationEmptyProperty, value);
    }
    
    public bool IsToolTipEmpty
    {
        get => GetValue(IsToolTipEmptyProperty);
        private set => SetValue(IsToolTipEmptyProperty, value);
    }
    
    public event EventHandler<PointerReleasedEventArgs>? HyperlinkClick;
    
    internal TextBlock? MainTextBlock => _textBlock;
    
    internal TextBlock? ToolTipTextBlock => _toolTipTextBlock;
    
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        
        _textBlock = e.NameScope.Find<TextBlock>(TextBlockPartName);
        _toolTipTextBlock = e.NameScope.Find<TextBlock>(ToolTipTextBlockPartName);
        
        // Disposing the old set ends the previous step subscription before a new one starts.
        _bindingsDisposables?.Dispose();
        _bindingsDisposables = new CompositeDisposable();
        
        // A null Step is filtered out, so Switch keeps following the previous step, and a new step
        // replaces the old one's Representation stream; results are handled on the main thread.
        this.WhenAnyValue(x => x.Step)
            .Where(step => step is not null)
            .Select(step => step!.WhenPropertyChanged(x => x.Representation))
            .Switch()
            .WithLatestFrom(Observable.Return(this))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                // Item2 is this control, paired in by WithLatestFrom; each builder's emptiness is
                // read only after it has filled its block.
                x.Item2._propertyValuePairRepresentationBuilder
                    .FillMainTextBlock();
                x.Item2.IsRepresentationEmpty = x.Item2._propertyValuePairRepresentationBuilder.IsRepresentationEmpty;

                x.Item2._toolTipRepresentationBuilder
                    .FillTooltipTextBlock();
                x.Item2.IsToolTipEmpty = x.Item2._toolTipRepresentationBuilder.IsToolTipEmpty;
            })
            .DisposeWith(_bindingsDisposables);

        // Pointer handling is hooked to the parent only when it is a Panel; otherwise the manual
        // tooltip and the release fallback never run.
        if (Parent is Panel panel)
        {
            panel.PointerEntered += HandleParentPanelMouseEnter;
            panel.PointerExited += HandleParentPanelMouseLeave;
            panel.PointerPressed += HandleParentPanelMouseDown;
            panel.PointerReleased += HandleParentPanelMouseUp;
            panel.PointerMoved += HandleParentPanelMouseMove;
        }
    }

    private void SetTooltipOpenState(bool isOpen)
    {
        // Without the main text block there is no tooltip owner to open or close.
        if (_textBlock is null)
        {
            return;
        }
        
        ToolTip.SetIsOpen(_textBlock, isOpen);
    }
        
    /// <summary>A link's click is told as a click on this step's caption, which is what its handlers look at.</summary>
    private void HandleHyperlinkClick(object? sender, PointerReleasedEventArgs e)
    {
        HyperlinkClick?.Invoke(this, e);
    }
    
    private void HandleParentPanelMouseEnter(object? sender, PointerEventArgs e)
    {
        // When the caption has text, or the tooltip has none, the tooltip is left alone here.
        if (!IsRepresentationEmpty || IsToolTipEmpty)
        {
            return;
        }
        
        SetTooltipOpenState(true);
    }
    
    private void HandleParentPanelMouseLeave(object? sender, PointerEventArgs e)
    {
        if (!IsRepresentationEmpty || IsToolTipEmpty)
        {
            return;
        }
        
        SetTooltipOpenState(false);
    }

    private void HandleParentPanelMouseDown(object? sender, PointerPressedEventArgs e)
    {
        _isMouseDown = true;
        // The pressed link is recorded so the release can check whether the same link is still
        // under the pointer.
        _pressedLink = LinkAt(e);

        SetTooltipOpenState(false);
    }
    
    private void HandleParentPanelMouseUp(object? sender, PointerReleasedEventArgs e)
    {
        _isMouseDown = false;

        // The text block re-parents its links whenever it is arranged again, as it is when the press
        // starts a drag of the step, so a link may not be hit or may lose the release: a release
        // over the pressed link that the link did not take is told here.
        if (_pressedLink is { } link && LinkAt(e) == link && !ReferenceEquals(e.Source, link))
        {
            HandleHyperlinkClick(link, e);
        }
        // The pressed link is cleared on every release, so a later release cannot reuse it.
        _pressedLink = null;
    }

    /// <summary>The caption's link under the pointer, found by where the links are.</summary>
    private TextBlock? LinkAt(PointerEventArgs e)
        => _textBlock?.Inlines?.OfType<Avalonia.Controls.Documents.InlineUIContainer>().Select(container => container.Child).OfType<TextBlock>()
            .FirstOrDefault(link => link.Classes.Contains(HyperlinkFactory.TextBlockHyperlinkClassName) && new Rect(link.Bounds.Size).Contains(e.GetPosition(link)));

    private void HandleParentPanelMouseMove(object? sender, PointerEventArgs e)
    {
        // The tooltip is kept closed while the pointer moves with a button held, as during a drag.
        if (_isMouseDown)
        {
            SetTooltipOpenState(false);
        }
    }
}
