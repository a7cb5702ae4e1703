using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Utilities;
using BR.Logic;
using Studio.Helpers;
using Studio.Localization;

namespace Studio.Controls;

// Hyperlink representation elements reuse factory. As a rule of thumb, Hyperlink elements in the
// representation are only created once per window open and are never destroyed.
internal sealed class HyperlinkFactory : RepresentationItemFactory<InlineUIContainer>
{
    internal const string TextBlockHyperlinkClassName = "link";

    // Limit the width of text hyperlinks to prevent them from sticking out of the representation border. 
    private const double HyperlinkMaxWidth                    = 100;
    private const int    HyperlinkMaxLines                    = 1;

    internal HyperlinkFactory() { }

    // Either creates a new InlineUIContainer with a hyperlink (if none are cached) or reassigns a cached hyperlink.
    internal InlineUIContainer GetCachedHyperlinkOrCreateNew(StepPropertyValue propertyValue,
                                                             EventHandler<PointerReleasedEventArgs> hyperlinkClickHandler,
                                                             AbstractStep step,
                                                             BaselineAlignment baselineAlignment)
    {
        // Takes an arbitrary cached container, since the set has no order. Any cached hyperlink is
        // interchangeable because every field that varies per caption is reassigned below.
        var hyperlinkContainer = _cachedItems.FirstOrDefault();
        if (hyperlinkContainer is null)
            hyperlinkContainer = CreateHyperlink(propertyValue, hyperlinkClickHandler, step, baselineAlignment);
        else
            ConfigureHyperlink(hyperlinkContainer, propertyValue, hyperlinkClickHandler, step, baselineAlignment);

        // Moving the container from the cache to the displayed set keeps it in exactly one set, so
        // the next CacheAllDisplayedItems returns it without duplicates and it is never handed out
        // twice in one pass.
        _displayedItems.Add(hyperlinkContainer);
        _cachedItems.Remove(hyperlinkContainer);
        return hyperlinkContainer;
    }

    private InlineUIContainer CreateHyperlink(StepPropertyValue propertyValue,
                                              EventHandler<PointerReleasedEventArgs> hyperlinkClickHandler,
                                              AbstractStep step,
                                              BaselineAlignment baselineAlignment)
    {
        // Width and line limits are set only at creation, as ConfigureHyperlink never changes
        // them, so reused containers keep them too.
        var hyperlinkTextBlock = new TextBlock
        {
            MaxWidth = HyperlinkMaxWidth,
            MaxLines = HyperlinkMaxLines
        };

        var hyperlinkContainer = new InlineUIContainer { Child = hyperlinkTextBlock };

        ConfigureHyperlink(hyperlinkContainer, propertyValue, hyperlinkClickHandler, step, baselineAlignment);
        return hyperlinkContainer;
    }

    private void ConfigureHyperlink(InlineUIContainer                   hyperlinkContainer,
                                    StepPropertyValue                   propertyValue,
                                    EventHandler<PointerReleasedEventArgs> hyperlinkClickHandler,
                                    AbstractStep                        step,
                                    BaselineAlignment                   baselineAlignment)
    {
        // The child is always the TextBlock created in CreateHyperlink, so the cast holds for
        // every container this factory owns.
        var hyperlinkTextBlock = (TextBlock)hyperlinkContainer.Child!;

        // Assign the hyperlink's DataContext to the value
        // that the hyperlink represents.
        hyperlinkTextBlock.DataContext = propertyValue;
        // The step travels in Tag so the shared click handler can tell which step's link was
        // released.
        hyperlinkTextBlock.Tag         = step;

        // Apply the "link" class to the hyperlink, which will give
        // it a hand cursor and an underline text decoration (which
        // are defined in the Representation.axaml).
        if (!hyperlinkTextBlock.Classes.Contains(TextBlockHyperlinkClassName))
            hyperlinkTextBlock.Classes.Add(TextBlockHyperlinkClassName);

        // Calling .Inlines.Clear() on a TextBlock empties the text from it.

        var textBlockRun = hyperlinkTextBlock.Inlines?.FirstOrDefault() as Run;

        // A reused container already holds its Run, so only its text changes. The baseline
        // alignment is set only when the Run is first made, so a later call with a different
        // alignment does not change it.
        if (textBlockRun is null)
        {
            textBlockRun = new Run { BaselineAlignment = baselineAlignment };
            // Clearing before adding leaves the new Run as the only inline, so FirstOrDefault
            // finds it on the next reuse.
            hyperlinkTextBlock.Inlines?.Clear();
            hyperlinkTextBlock.Inlines?.Add(textBlockRun);
        }

        // An empty or null value falls back to a localized placeholder, so the link never
        // collapses to zero width and stays clickable.
        textBlockRun.Text = string.IsNullOrEmpty(propertyValue.ValueRepresentation) ? UIElements.Script_EmptyTextBlock_Representation
                                                                                    : propertyValue.ValueRepresentation;

        // Resubscribe to the hyperlink's PointerReleased event.
        WeakEventHandlerManager.Unsubscribe<PointerReleasedEventArgs, FlowchartStepRepresentation>(hyperlinkTextBlock, nameof(hyperlinkTextBlock.PointerReleased),
                                                                                                   hyperlinkClickHandler);

        // Unsubscribing first keeps a reused container from invoking the same handler twice. The
        // weak subscription does not let the text block keep the handler's owner alive.
        WeakEventHandlerManager.Subscribe<InputElement, PointerReleasedEventArgs, FlowchartStepRepresentation>(hyperlinkTextBlock,
                                                                                                                nameof(hyperlinkTextBlock.PointerReleased),
                                                                                                                hyperlinkClickHandler);
    }
}
