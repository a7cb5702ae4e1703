/*
 * Builds, in code, the visual template for one script step: a two-column grid with an icon on the
 * left across both rows, a title row with error and warning icons, and a representation row
 * underneath. Every child reads its values through bindings (Title, HaveErrors, HasWarnings,
 * ErrorString, WarningString, Representation, EnableStatus) against the step set as its data
 * context. Styles attached to the root change colours and opacity from the Errors and Warnings
 * classes and the :disabled pseudo-class. Hyperlink clicks in the representation reach the view
 * model only when the step is a PropertySet.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Activities;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using BR.Logic;
using Core;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Studio.Controls;
using Studio.Extensions;
using Studio.ViewModels.ProjectScreen;
using UI.Behaviors;
using BR.Logic.Processor;

namespace Studio.Views.ProjectScreen;

public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    /// <summary>
    /// Has the HyperlinkClick handler signature so BuildStepTemplate can subscribe it on each step
    /// representation it creates.
    /// </summary>
    private async void HandleStepRepresentationHyperlinkClickAsync(object? sender, Avalonia.Input.PointerReleasedEventArgs e)
    {
        // Hyperlink clicks from any step that is not a PropertySet, or from any other sender, are
        // ignored.
        if (sender is not FlowchartStepRepresentation { Step: PropertySet stepPropertySet })
        {
            return;
        }
        // ViewModel is assumed to be set by the time a user can click, since the template only
        // renders inside the bound view.
        await ViewModel!.HandleExpressionTextBlockPointerPressedAsync(stepPropertySet);
    }

    /// <summary>
    /// The step argument is not read; all content comes from bindings resolved against the data
    /// context given by the template host. The three registered names let this tree's
    /// IconPresenter, TitleTextBlock and WarningIcon be looked up by name.
    /// </summary>
    private Control BuildStepTemplate(object? step, INameScope nameScope)
    {
        // Disabling the root through EnableStatus puts every child into :disabled, which the
        // dimming styles below select on. The transparent background makes the empty parts of the
        // grid hit-testable.
        var root = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            [!InputElement.IsEnabledProperty] = new Binding("EnableStatus") { Mode = BindingMode.OneWay }
        };
        // Column 0 sizes to the icon, column 1 takes the rest; row 0 holds the title and row 1 the
        // representation.
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        // Every PathIcon under the root is hidden by default and shown only when it has Warnings
        // without Errors. The error icon escapes this because its IsVisible binding is a local
        // value, which outranks style setters.
        var pathIconStyle = new Style(x => x.OfType<PathIcon>());
        pathIconStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
        var pathIconWarningStyle = new Style(x => x.Nesting().Class("Warnings").Not(y => y.Class("Errors")));
        pathIconWarningStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, true));
        pathIconStyle.Children.Add(pathIconWarningStyle);
        root.Styles.Add(pathIconStyle);

        var iconPresenterStyle = new Style(x => x.OfType<ContentControl>().Name("IconPresenter"));
        // Disabled steps draw their icon at 40% opacity.
        var iconPresenterDisabledStyle = new Style(x => x.Nesting().Class(":disabled"));
        iconPresenterDisabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.4));
        iconPresenterStyle.Children.Add(iconPresenterDisabledStyle);
        root.Styles.Add(iconPresenterStyle);

        // Title colour is primary by default, negative with Errors, and the warning colour only
        // with Warnings and no Errors. For example, a step with both errors and warnings gets the
        // negative colour.
        var titleStyle = new Style(x => x.OfType<TextBlock>().Name("TitleTextBlock"));
        titleStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Text.Primary")));
        var titleErrorsStyle = new Style(x => x.Nesting().Class("Errors"));
        titleErrorsStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Stroke.Semantic.Negative")));
        titleStyle.Children.Add(titleErrorsStyle);
        var titleWarningsStyle = new Style(x => x.Nesting().Class("Warnings").Not(y => y.Class("Errors")));
        // Unlike the neighbouring dynamic resources, this brush is looked up once when the
        // template is built.
        titleWarningsStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, this.FindResource("Semantic.Warning")));
        titleStyle.Children.Add(titleWarningsStyle);
        // Added after the error and warning styles so the disabled colour applies when several of
        // them match.
        var titleDisabledStyle = new Style(x => x.Nesting().Class(":disabled"));
        titleDisabledStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepTitleForegroundDisabledBrush")));
        titleStyle.Children.Add(titleDisabledStyle);
        root.Styles.Add(titleStyle);

        // Applies to any TextBlock carrying the representation class within this root, with a
        // separate brush when disabled.
        var representationStyle = new Style(x => x.OfType<TextBlock>().Class("representation"));
        representationStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepRepresentationForegroundBrush")));
        root.Styles.Add(representationStyle);

        var representationDisabledStyle = new Style(x => x.OfType<TextBlock>().Class("representation").Class(":disabled"));
        representationDisabledStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepRepresentationForegroundDisabledBrush")));
        root.Styles.Add(representationDisabledStyle);

        var imageStyle = new Style(x => x.OfType<Image>());
        var imageDisabledStyle = new Style(x => x.Nesting().Class(":disabled"));
        imageDisabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.4));
        imageStyle.Children.Add(imageDisabledStyle);
        root.Styles.Add(imageStyle);

        // The step itself is the content, and the ImageKindStepTemplateSelector resource picks how
        // its icon is drawn.
        var iconPresenter = new ContentControl
        {
            Name = "IconPresenter",
            Margin = new Thickness(0, 0, 12, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            [!ContentControl.ContentProperty] = new Binding("."),
            ContentTemplate = this.FindResource("ImageKindStepTemplateSelector") as IDataTemplate
        };
        nameScope.Register("IconPresenter", iconPresenter);
        Grid.SetRow(iconPresenter, 0);
        // Spanning both rows keeps the icon vertically centred beside the title and the
        // representation.
        Grid.SetRowSpan(iconPresenter, 2);
        Grid.SetColumn(iconPresenter, 0);
        root.Children.Add(iconPresenter);

        var titleGrid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        Grid.SetRow(titleGrid, 0);
        Grid.SetColumn(titleGrid, 1);
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        root.Children.Add(titleGrid);

        var titleTextBlock = new TextBlock
        {
            Name = "TitleTextBlock",
            Margin = new Thickness(0, 0, 8, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            [!TextBlock.TextProperty] = new Binding("Title"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameScope.Register("TitleTextBlock", titleTextBlock);
        Grid.SetRow(titleTextBlock, 0);
        Grid.SetColumn(titleTextBlock, 0);
        // Aligns the title text at the bottom of its cell so it sits directly above the
        // representation row.
        TextBlockBaselineAlignmentBehavior.SetBaselineAlignment(titleTextBlock, BaselineAlignment.Bottom);
        titleTextBlock.Classes.Add("semibold");
        titleTextBlock.Classes.Add("size-13");
        // These class bindings toggle Errors and Warnings from the step, feeding the title colour
        // styles.
        titleTextBlock.BindClass("Errors", new Binding("HaveErrors"), null);
        titleTextBlock.BindClass("Warnings", new Binding("HasWarnings"), null);
        titleGrid.Children.Add(titleTextBlock);

        var errorIcon = new PathIcon
        {
            Margin = new Thickness(0, 8, 8, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Cursor = new Cursor(StandardCursorType.Help),
            Foreground = this.FindResource("Stroke.Semantic.Negative") as IBrush,
            [!Visual.IsVisibleProperty] = new Binding("HaveErrors"),
            [!ToolTip.TipProperty] = new Binding("ErrorString")
        };
        Grid.SetRow(errorIcon, 0);
        Grid.SetColumn(errorIcon, 1);
        errorIcon.Classes.Add("icon");
        errorIcon.Classes.Add("warning");
        titleGrid.Children.Add(errorIcon);

        var warningIcon = new PathIcon
        {
            Name = "WarningIcon",
            Margin = new Thickness(0, 8, 8, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Cursor = new Cursor(StandardCursorType.Help),
            Foreground = this.FindResource("Semantic.Warning") as IBrush,
            [!ToolTip.TipProperty] = new Binding("WarningString")
        };
        nameScope.Register("WarningIcon", warningIcon);
        // Shares the error icon's cell; the hidden-by-default style shows it only for warnings
        // without errors, so the two icons do not appear together from these rules.
        Grid.SetColumn(warningIcon, 1);
        warningIcon.Classes.Add("icon");
        warningIcon.Classes.Add("attention");
        // Without these classes the PathIcon style would keep the warning icon hidden.
        warningIcon.BindClass("Errors", new Binding("HaveErrors"), null);
        warningIcon.BindClass("Warnings", new Binding("HasWarnings"), null);
        titleGrid.Children.Add(warningIcon);

        // Step is bound to the whole data context so the click handler can check whether it is a
        // PropertySet.
        var stepRepresentation = new FlowchartStepRepresentation
        {
            Margin = new Thickness(0, 0, 8, 5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Focusable = false,
            [!FlowchartStepRepresentation.RepresentationProperty] = new Binding("Representation"),
            [!FlowchartStepRepresentation.StepProperty] = new Binding(".")
        };
        Grid.SetRow(stepRepresentation, 1);
        Grid.SetColumn(stepRepresentation, 1);
        // Each built template subscribes separately, and every click runs through the same view
        // handler.
        stepRepresentation.HyperlinkClick += HandleStepRepresentationHyperlinkClickAsync;
        root.Children.Add(stepRepresentation);

        return root;
    }
}
