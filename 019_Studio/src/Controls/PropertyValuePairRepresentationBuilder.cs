/*
 * Fills a step's main text block with "Name: value" pairs separated by "; ", each value being a
 * clickable link. A value with a screenshot also gets an icon placed before the link, whose
 * tooltip shows the decoded image. Before the block is cleared, the three factories are told to
 * cache what they display, and the Get…OrCreateNew calls then draw inlines from them. A
 * property-set step with no values shows its representation as a single link.
 * IsRepresentationEmpty reports whether anything was added.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using DynamicData;
using BR.Logic;
using UI.Behaviors;

namespace Studio.Controls;

internal sealed class PropertyValuePairRepresentationBuilder : RepresentationBuilder
{
    /// <summary>
    /// Placed only between pairs, never after the last one.
    /// </summary>
    private const string PropertiesSeparator = "; ";

    /// <summary>
    /// Attached to every value link, including the single property-set link.
    /// </summary>
    private readonly EventHandler<PointerReleasedEventArgs> _hyperlinkClickHandler;
    private readonly RunFactory                             _mainRunFactory;
    private readonly HyperlinkFactory                       _mainHyperlinkFactory;
    private readonly XPathIconFactory                       _mainXPathIconFactory;

    internal PropertyValuePairRepresentationBuilder(
        FlowchartStepRepresentation representationControl,
        EventHandler<PointerReleasedEventArgs> hyperlinkClickHandler
    ) : base(representationControl)
    {
        _hyperlinkClickHandler = hyperlinkClickHandler;

        _mainRunFactory       = new RunFactory();
        _mainHyperlinkFactory = new HyperlinkFactory();
        _mainXPathIconFactory = new XPathIconFactory();
    }

    /// <summary>
    /// Updated only by a completed fill; the early return in FillMainTextBlock leaves the previous
    /// value.
    /// </summary>
    internal bool IsRepresentationEmpty { get; private set; }

    private TextBlock TextBlock => _representationControl.MainTextBlock;

    internal void FillMainTextBlock()
    {
        if (Step == null ||
            TextBlock == null
        )
        {
            return;
        }

        // Caching has to happen before Inlines.Clear below, while the factories' items are still
        // displayed.
        _mainRunFactory.CacheAllDisplayedItems();
        _mainHyperlinkFactory.CacheAllDisplayedItems();
        _mainXPathIconFactory.CacheAllDisplayedItems();

        TextBlock.Inlines?.Clear();

        // A value is kept when no option is selected, when its property lists no options, or when
        // those options include the selected one. The kept values are ordered by the position of
        // their property name in Step.Properties.
        var valuedProperties = Step.InPropertyValues
            .Where(spv => Step.SelectedOptionId == null ||
                          !spv.Property.Options.Any() ||
                          spv.Property.Options.Contains(Step.SelectedOptionId.Value)
            )
            .OrderBy(spv => Step.Properties.Select(p => p.Name).IndexOf(spv.Property.Name));

        // The query is deferred, so Count and every ElementAt rerun the filter and sort.
        int count = valuedProperties.Count();

        for (int i = 0; i < count; i++)
        {
            StepPropertyValue propertyValue = valuedProperties.ElementAt(i);

            // Every pair except the last gets a separator. With count 3, pairs 0 and 1 get one and
            // pair 2 does not.
            bool addSeparator = (count > 1) && (i < count - 1);

            // The icon path is taken only when the screenshot string is non-empty.
            if (propertyValue.XPathSettings != null && !string.IsNullOrEmpty(propertyValue.XPathSettings.ScreenShotBase64))
            {
                AddXPathPropertyKeyValuePair(TextBlock, propertyValue, addSeparator);
            }
            else
            {
                AddRegularPropertyKeyValuePair(TextBlock, propertyValue, addSeparator);
            }
        }

        // A "set variable" step has no property values: its assignment is its one link, which opens
        // its expression editor.
        if (count == 0 && Step is PropertySet propertySet)
        {
            // Uses the step's representation text, styled with the hyperlink class and hosted in
            // an InlineUIContainer.
            var link = new TextBlock { Text = propertySet.Representation, Classes = { HyperlinkFactory.TextBlockHyperlinkClassName } };
            link.PointerReleased += _hyperlinkClickHandler;
            TextBlock.Inlines?.Add(new InlineUIContainer { Child = link });
            // Counting the link keeps the step from being reported as empty.
            count = 1;
        }

        // Forces layout so the block's size reflects the new inlines right away.
        TextBlock.UpdateLayout();
        
        IsRepresentationEmpty = count == 0;
    }

    private void AddXPathPropertyKeyValuePair(TextBlock textBlock, StepPropertyValue propertyValue, bool addSeparator)
    {
        string propertyKey = propertyValue.Property.ScreenName + ": ";

        // The block's baseline alignment, read from the attached behavior, is passed to every
        // created inline.
        var baselineAlignment = textBlock.GetValue(TextBlockBaselineAlignmentBehavior.BaselineAlignmentProperty);

        Run                  run             = _mainRunFactory.GetCachedRunOrCreateNew(propertyKey, baselineAlignment);
        InlineUIContainer    hyperlink       = _mainHyperlinkFactory.GetCachedHyperlinkOrCreateNew(propertyValue, _hyperlinkClickHandler, Step, baselineAlignment);
        // May be null; then the pair has no icon and no screenshot tooltip.
        InlineUIContainer?   xPathIconButton = _mainXPathIconFactory.GetCachedXPathIconOrCreateNew();

        if (xPathIconButton != null)
        {
            // The screenshot is decoded again on every fill.
            ToolTip.SetTip(xPathIconButton.Child, GetImageFromBase64(propertyValue.XPathSettings!.ScreenShotBase64));
        }

        textBlock.Inlines?.Add(run);

        if (xPathIconButton != null)
        {
            textBlock.Inlines?.Add(xPathIconButton); // Added before hyperlink
        }

        textBlock.Inlines?.Add(hyperlink);

        if (addSeparator)
        {
            textBlock.Inlines?.Add(PropertiesSeparator);
        }
    }

    private void AddRegularPropertyKeyValuePair(TextBlock textBlock, StepPropertyValue propertyValue, bool addSeparator)
    {
        string propertyKey = propertyValue.Property.ScreenName + ": ";

        var baselineAlignment = textBlock.GetValue(TextBlockBaselineAlignmentBehavior.BaselineAlignmentProperty);

        Run               run       = _mainRunFactory.GetCachedRunOrCreateNew(propertyKey, baselineAlignment);
        InlineUIContainer hyperlink = _mainHyperlinkFactory.GetCachedHyperlinkOrCreateNew(propertyValue, _hyperlinkClickHandler, Step, baselineAlignment);

        textBlock.Inlines?.Add(run);
        textBlock.Inlines?.Add(hyperlink);

        if (addSeparator)
        {
            textBlock.Inlines?.Add(PropertiesSeparator);
        }
    }
}
