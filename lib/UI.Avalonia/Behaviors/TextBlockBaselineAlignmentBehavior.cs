using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace UI.Behaviors
{
    /// <summary>
    /// The baseline alignment that the inlines built into a text block take (the step captions'
    /// runs and links); <see cref="BaselineAlignment.Baseline"/> unless set.
    /// </summary>
    public static class TextBlockBaselineAlignmentBehavior
    {
        public static readonly AttachedProperty<BaselineAlignment> BaselineAlignmentProperty =
            AvaloniaProperty.RegisterAttached<TextBlock, BaselineAlignment>("BaselineAlignment", typeof(TextBlockBaselineAlignmentBehavior), BaselineAlignment.Baseline);

        public static BaselineAlignment GetBaselineAlignment(TextBlock textBlock) => textBlock.GetValue(BaselineAlignmentProperty);

        public static void SetBaselineAlignment(TextBlock textBlock, BaselineAlignment value) => textBlock.SetValue(BaselineAlignmentProperty, value);
    }
}
