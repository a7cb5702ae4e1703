/*
 * Fills a step's tooltip text block from Step.Representation, whose "[Name]" placeholders are
 * replaced by value links. The literal text before each placeholder becomes a run, followed by the
 * value's link, with a screenshot icon placed before the link when a screenshot exists. Text after
 * the last placed placeholder is appended at the end. With no matching values, a non-empty
 * representation is shown as one plain run. The factories cache their displayed items before each
 * rebuild and are reused only within this tooltip block.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Media;
using BR.Logic;
using UI.Behaviors;

namespace Studio.Controls;

internal sealed class ToolTipRepresentationBuilder : RepresentationBuilder
{
    private readonly EventHandler<PointerReleasedEventArgs> _hyperlinkClickHandler;
    private readonly RunFactory                             _toolTipRunFactory;
    private readonly HyperlinkFactory                       _toolTipHyperlinkFactory;
    private readonly XPathIconFactory                       _toolTipXPathIconFactory;

    internal ToolTipRepresentationBuilder(
        FlowchartStepRepresentation representationControl,
        EventHandler<PointerReleasedEventArgs> hyperlinkClickHandler
    ) : base(representationControl)
    {
        _hyperlinkClickHandler = hyperlinkClickHandler;

        _toolTipRunFactory       = new RunFactory();
        _toolTipHyperlinkFactory = new HyperlinkFactory();
        _toolTipXPathIconFactory = new XPathIconFactory();
    }

    internal bool IsToolTipEmpty { get; private set; }

    private TextBlock ToolTipTextBlock => _representationControl.ToolTipTextBlock;

    internal void FillTooltipTextBlock()
    {
        // Set first, so both early returns report an empty tooltip.
        IsToolTipEmpty = true;

        if (Step == null ||
            ToolTipTextBlock == null
        )
        {
            return;
        }

        _toolTipRunFactory.CacheAllDisplayedItems();
        _toolTipHyperlinkFactory.CacheAllDisplayedItems();
        _toolTipXPathIconFactory.CacheAllDisplayedItems();

        ToolTipTextBlock.Inlines?.Clear();

        // Filters on the bare property name, not the bracketed placeholder, and orders by its
        // first occurrence. A name that appears only unbracketed passes here, but the loop then
        // finds no placeholder for it.
        var valuedProperties = Step.PropertyValues.Where(spv => Step.Representation.Contains(spv.PropertyName))
                                .OrderBy(spv => Step.Representation.IndexOf(spv.PropertyName));

        int count = valuedProperties.Count();

        var baselineAlignment = ToolTipTextBlock.GetValue(TextBlockBaselineAlignmentBehavior.BaselineAlignmentProperty);

        // With no values and a null or empty representation, this is skipped, the loop does
        // nothing, and the tooltip stays empty apart from the trailing space.
        if (count == 0 && !string.IsNullOrEmpty(Step.Representation))
        {
            Run run = _toolTipRunFactory.GetCachedRunOrCreateNew(Step.Representation, baselineAlignment);

            ToolTipTextBlock.Inlines?.Add(run);

            IsToolTipEmpty = false;

            return;
        }

        // Index of the first representation character not yet consumed.
        int i = 0;

        for (int j = 0; j < count; j++)
        {
            StepPropertyValue propertyValue = valuedProperties.ElementAt(j);

            string representationStr = Step.Representation;
            string propertyIdentifier = "[" + propertyValue.PropertyName + "]";

            // Example: in "Click [Target] then [Delay]s", Target gives index 6 and literal text
            // "Click ", and i becomes 14. Delay gives index 20 and literal text " then ", and i
            // becomes 27. The trailing text is "s".
            int index           = representationStr.IndexOf(propertyIdentifier);
            int regularTextSize = index - i;

            // A placeholder not found, or one before the last consumed, adds nothing; the text not
            // yet consumed goes with the next part or with the trailing text.
            if (index >= 0 && regularTextSize >= 0)
            {
                string regularText = representationStr.Substring(i, regularTextSize);

                // Moves past the placeholder so the next literal text starts after it.
                i = index + propertyIdentifier.Length;

                if (propertyValue.XPathSettings != null && !string.IsNullOrEmpty(propertyValue.XPathSettings.ScreenShotBase64))
                {
                    AddXPathToolTipPart(ToolTipTextBlock, propertyValue, Step, regularText, baselineAlignment);
                }
                else
                {
                    AddRegularToolTipPart(ToolTipTextBlock, propertyValue, Step, regularText, baselineAlignment);
                }
            }

            // Trailing text after the final placed placeholder is appended after the last property.
            if (j == count - 1)
            {
                // May be empty when the representation ends with a placeholder.
                string trailingText = representationStr.Substring(i);

                ToolTipTextBlock.Inlines?.Add(trailingText);
            }
        }

        // Only reached with count 0 when the representation is null or empty.
        IsToolTipEmpty = count == 0;

        // Appended after every fill that reaches this point, even when nothing else was added.
        ToolTipTextBlock.Inlines?.Add(" ");

        ToolTipTextBlock.UpdateLayout();
    }

    /// <summary>
    /// Adds the literal-text run, then the screenshot icon when the factory supplies one, then the
    /// value link.
    /// </summary>
    private void AddXPathToolTipPart(
        TextBlock          toolTipTextBlock,
        StepPropertyValue  propertyValue,
        AbstractStep       step,
        string             regularText,
        BaselineAlignment baselineAlignment
    )
    {
        Run               run       = _toolTipRunFactory.GetCachedRunOrCreateNew(regularText, baselineAlignment);
        InlineUIContainer hyperlink = _toolTipHyperlinkFactory.GetCachedHyperlinkOrCreateNew(propertyValue, _hyperlinkClickHandler, step, baselineAlignment);

        InlineUIContainer? xPathIconButton = _toolTipXPathIconFactory.GetCachedXPathIconOrCreateNew();

        if (xPathIconButton != null)
        {
            ToolTip.SetTip(xPathIconButton.Child, GetImageFromBase64(propertyValue.XPathSettings!.ScreenShotBase64));
        }

        toolTipTextBlock.Inlines?.Add(run);

        if (xPathIconButton != null)
        {
            toolTipTextBlock.Inlines?.Add(xPathIconButton); // Added before hyperlink
        }

        toolTipTextBlock.Inlines?.Add(hyperlink);
    }

    /// <summary>
    /// Adds the literal-text run followed by the value link, with no icon.
    /// </summary>
    private void AddRegularToolTipPart(
        TextBlock          toolTipTextBlock,
        StepPropertyValue  propertyValue,
        AbstractStep       step,
        string             regularText,
        BaselineAlignment baselineAlignment
    )
    {
        Run               run       = _toolTipRunFactory.GetCachedRunOrCreateNew(regularText, baselineAlignment);
        InlineUIContainer hyperlink = _toolTipHyperlinkFactory.GetCachedHyperlinkOrCreateNew(propertyValue, _hyperlinkClickHandler, step, baselineAlignment);

        toolTipTextBlock.Inlines?.Add(run);
        toolTipTextBlock.Inlines?.Add(hyperlink);
    }
}
