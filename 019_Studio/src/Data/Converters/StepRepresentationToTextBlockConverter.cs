/*
 * Builds a TextBlock from a step's representation text by turning each "[PropertyName]"
 * placeholder into an inline link TextBlock, preceded by a screenshot icon Canvas when that
 * property value carries a screenshot. The result is parsed as XAML at runtime. The three bound
 * inputs are the representation string, the step and the ScriptDocumentView that receives link
 * clicks. After parsing, each inline control is matched back to its StepPropertyValue by name and
 * gets its bindings. The constructor registers a shared StepPropertyValueToImageConverter in
 * application resources, and the icon tooltips later look it up by that same name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using BR.Logic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Data.Converters;
using Avalonia.Controls.Documents;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Utilities;
using Studio.Settings;
using Studio.Views.ProjectScreen;


namespace Studio.Data.Converters;

public sealed class StepRepresentationToTextBlockConverter : IMultiValueConverter
{
    /// <summary>
    /// {0} is the property name, which is how the parsed control is matched back to its
    /// StepPropertyValue.
    /// </summary>
    private const string HyperlinkFormat = "<TextBlock Name=\"{0}\" Classes=\"property\" Background=\"Transparent\" Cursor=\"Hand\" VerticalAlignment=\"Center\"/>";
    /// <summary>
    /// {0} is given the property name plus "_Icon", a suffix that the inline loop strips off again
    /// to find the property.
    /// </summary>
    private const string IconFormat = "<Canvas Width=\"25\" Height=\"20\" Name=\"{0}\">\n    <Path Fill=\"#FF5A99FA\">\n        <Path.Data>\n            <PathGeometry Figures=\"M6.85986 7.29596V16.0206H22.2428V7.29596H19.4876L17.1917 5H11.911L9.61501 7.29596H6.85986ZM14.6661 14.1838C16.4413 14.1838 17.8804 12.7447 17.8804 10.9694C17.8804 9.19421 16.4413 7.7551 14.6661 7.7551C12.8908 7.7551 11.4517 9.19421 11.4517 10.9694C11.4517 12.7447 12.8908 14.1838 14.6661 14.1838Z\" FillRule=\"EvenOdd\"/>\n        </Path.Data>\n    </Path>\n    <Path Stroke=\"#FF5A99FA\" StrokeDashArray=\"2,1\">\n        <Path.Data>\n            <PathGeometry Figures=\"M5.75679 14.7453H1V1H20.9932V5.82222\" FillRule=\"NonZero\"/>\n        </Path.Data>\n    </Path>\n</Canvas>";
    /// <summary>
    /// Optimal mode runs the value representation first and then trims it to at most 40 characters;
    /// Lazy builds the chain once per converter instance, on first use.
    /// </summary>
    private readonly Lazy<CombinedConverter> _convertersToOptimalDisplayMode = new Lazy<CombinedConverter>(() =>
    {
        var convertersCombiner = new CombinedConverter();
        convertersCombiner.Converters = new List<IValueConverter>
        {
            new ValueRepresentationConverter(),
            new TextTrimmerConverter {MaxLength = 40 }
        };

        return convertersCombiner;
    });
    /// <summary>
    /// Full mode shows the value representation untrimmed.
    /// </summary>
    private readonly Lazy<CombinedConverter> _convertersToFullDisplayMode = new Lazy<CombinedConverter>(() => new CombinedConverter { Converters = new List<IValueConverter> { new ValueRepresentationConverter() } });
    /// <summary>
    /// The doubled braces survive interpolation as a literal {0}, which the later string.Format
    /// fills with the escaped, substituted text.
    /// </summary>
    private string TextBlockFormat => $"\n<TextBlock xmlns=\"https://github.com/avaloniaui\"\n           xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\n           Name=\"Representation\"\n           MinHeight=\"16\"\n           Classes=\"representation\">\n    {{0}}\n</TextBlock>";

    public StepRepresentationToTextBlockConverter()
    {
        // Registers only when no resource key matches, so creating several converters adds a
        // single shared instance.
        if (Application.Current.Resources.All(x => x.Key.ToString() != nameof(StepPropertyValueToImageConverter)))
            Application.Current.Resources.Add(nameof(StepPropertyValueToImageConverter), new StepPropertyValueToImageConverter());
    }

    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        // Any missing or mistyped input yields UnsetValue instead of a control.
        if (values is not { Count: 3 } || values[0] is not string representation || values[1] is not AbstractStep step || values[2] is not ScriptDocumentView view)
            return AvaloniaProperty.UnsetValue;

        // Line breaks must become LineBreak elements before parsing, because a raw newline inside
        // the XAML TextBlock content would not render as a break.
        // The text is XAML content, so its own markup characters ("<" of a condition) are escaped.
        representation = System.Security.SecurityElement.Escape(representation).Replace("\n", "<LineBreak/>");
        // Escape leaves square brackets alone, so the placeholders still match here; for example
        // "Click [Target]" becomes an icon container followed by a link container when Target has
        // a screenshot.
        foreach (var propertyValue in step.PropertyValues)
        {
            var contentToReplace = "<InlineUIContainer>" + string.Format(HyperlinkFormat, propertyValue.PropertyName) + "</InlineUIContainer>";
            // A screenshot on either the XPath settings or the value itself adds the icon.
            if (!string.IsNullOrEmpty(propertyValue.XPathSettings?.ScreenShotBase64) || !string.IsNullOrEmpty(propertyValue.ScreenShotBase64))
                contentToReplace = "<InlineUIContainer>" + $"{string.Format(IconFormat, propertyValue.PropertyName + "_Icon")}" + "</InlineUIContainer>" + contentToReplace;

            representation = representation.Replace("[" + propertyValue.PropertyName + "]", contentToReplace);
        }

        representation = string.Format(TextBlockFormat, representation);

        var textBlock = (TextBlock)AvaloniaRuntimeXamlLoader.Parse(representation);
        textBlock.DataContext = step;
        // One binding is shared by all links and switches between two brush resources as the
        // root's effective enabled state changes.
        IBinding foregroundBinding = textBlock.GetObservable<bool>(InputElement.IsEffectivelyEnabledProperty!)
            .Select(isEnabled => isEnabled ? "StepRepresentationHyperlinkForegroundBrush" : "StepRepresentationHyperlinkForegrounDisableddBrush")
            .Select(resourceName => Application.Current!.FindResource(resourceName)!)
            .ToBinding();

        // The display mode is read on each conversion, so a setting change reaches only text
        // blocks built afterwards.
        Lazy<CombinedConverter> converters = ApplicationSettings.Default.StringsDisplayMode == StringsDisplayMode.Optimal ? _convertersToOptimalDisplayMode : _convertersToFullDisplayMode;
        // The path resolves against each link's DataContext, which is its StepPropertyValue.
        Binding textBinding = new("ValueRepresentation", BindingMode.OneWay) { Converter = converters.Value };
        // With no inlines the block is returned at once, which also skips the PropertySet wiring
        // below.
        if (textBlock.Inlines is not { } inlines)
            return textBlock;

        foreach (Inline inline in inlines)
        {
            if (inline is not InlineUIContainer { Child: { } innerControl})
                continue;

            // "_Icon" is five characters, so "Target_Icon" gives "Target".
            string propertyName = innerControl.Name.EndsWith("_Icon") ? innerControl.Name[..^5] : innerControl.Name;
            // The first value with that name wins; containers with no matching value stay unbound.
            StepPropertyValue? propValue = step.PropertyValues.FirstOrDefault(x => x.PropertyName == propertyName);
            if (propValue == null)
                continue;

            innerControl.DataContext = propValue;
            innerControl.Tag = step;
            if (innerControl is TextBlock innerTextBlock)
            {
                innerTextBlock[!TextBlock.ForegroundProperty] = foregroundBinding;
                innerTextBlock[!TextBlock.TextProperty] = textBinding;

                // With a weak subscription the text block doesn't keep the view alive.
                WeakEventHandlerManager.Subscribe<InputElement, PointerReleasedEventArgs, ScriptDocumentView>(innerTextBlock, nameof(InputElement.PointerReleased), view.HandleExpressionTextBlockPointerPressedAsync);
            }
            else if (innerControl is Canvas)
            {
                // A binding with no path hands the tooltip's data context to the registered image
                // converter.
                ToolTip.SetTip(innerControl, new ToolTip { [!ContentControl.ContentProperty] = new Binding { Converter = (IValueConverter)Application.Current.Resources[nameof(StepPropertyValueToImageConverter)]! } });
            }
        }

        // A "set variable" step has no property values: its assignment is its one link, which opens
        // its expression editor, as in the flowchart.
        if (step is PropertySet propertySet)
        {
            textBlock[!TextBlock.ForegroundProperty] = foregroundBinding;
            textBlock.Background = Brushes.Transparent;
            textBlock.Cursor = new Cursor(StandardCursorType.Hand);
            // Unlike the links, this handler is attached directly and not through a weak
            // subscription.
            textBlock.PointerReleased += async (_, _) => await view.ViewModel!.HandleExpressionTextBlockPointerPressedAsync(propertySet);
        }

        return textBlock;
    }
}
