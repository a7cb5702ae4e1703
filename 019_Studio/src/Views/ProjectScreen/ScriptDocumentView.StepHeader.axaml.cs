/*
 * Builds, in code, the header shown for one script step: a grid with an image column on the left
 * and a text column on the right. Most parts bind to the step in the data context: EnableStatus,
 * HaveErrors, ErrorString, Title and Representation. Which row shows the representation depends on
 * a global application setting. Brushes, templates and converters are looked up from the view's
 * resources, so those keys must exist for the parts to render as styled.
 */
namespace Studio.Views.ProjectScreen
{
    using System;

    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.ReactiveUI;
    using Avalonia.Styling;

    using Studio.Settings;
    using Studio.ViewModels.ProjectScreen;

    using UI.Controls;

    public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
    {
        /// <summary>
        /// The caller's name scope receives the image border under "ImageBorder" so it can be found
        /// by name. Passing null skips that registration and nothing else.
        /// </summary>
        private Control BuildStepHeader(INameScope nameScope)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 16, 2),
                HorizontalAlignment = HorizontalAlignment.Left,
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                RowDefinitions = new RowDefinitions("*,*"),
            };
            // Disabling the grid disables every child, which is what makes the ":disabled" styles
            // below take effect.
            grid.Bind(Grid.IsEnabledProperty, new Binding("EnableStatus") { Mode = BindingMode.OneWay });

            // Local styles keyed by class let the title and representation text blocks change
            // brushes from the theme's dynamic resources.
            grid.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("title"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepTitleForegroundBrush")),
                    new Setter(TextBlock.FontSizeProperty, 14d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 4, 0, 4)),
                },
            });
            grid.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("title").Class(":disabled"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepTitleForegroundDisabledBrush")),
                },
            });
            grid.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("representation"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepRepresentationForegroundBrush")),
                },
            });
            grid.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("representation").Class(":disabled"))
            {
                Setters =
                {
                    new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("StepRepresentationForegroundDisabledBrush")),
                },
            });

            // The fixed width sets the size of the Auto column. With no row set, the border sits
            // in row 0.
            var imageBorder = new Border { Name = "ImageBorder", Width = 24 };
            Grid.SetColumn(imageBorder, 0);
            nameScope?.Register("ImageBorder", imageBorder);
            var imageContent = new ContentControl
            {
                ContentTemplate = this.FindResource("ImageKindStepTemplateSelector") as IDataTemplate,
            };
            // Binding to "." hands the whole step to the template selector, so it can choose the
            // image by the step's kind.
            imageContent.Bind(ContentControl.ContentProperty, new Binding("."));
            imageBorder.Child = imageContent;
            grid.Children.Add(imageBorder);

            // Shares row 0, column 0 with the image border; since it is added later, it is drawn
            // on top of the image when visible.
            var errorIcon = new ErrorIcon
            {
                Width = 18,
                Height = 18,
                Margin = new Thickness(0, 8, 0, 0),
            };
            Grid.SetRow(errorIcon, 0);
            Grid.SetColumn(errorIcon, 0);
            // Shown only when the step reports errors; its tooltip carries the error text.
            errorIcon.Bind(Visual.IsVisibleProperty, new Binding("HaveErrors") { Mode = BindingMode.OneWay });
            errorIcon.Bind(ToolTip.TipProperty, new Binding("ErrorString") { Mode = BindingMode.OneWay });
            grid.Children.Add(errorIcon);

            var title = new TextBlock();
            Grid.SetRow(title, 0);
            Grid.SetColumn(title, 1);
            title.Classes.Add("title");
            title.Bind(TextBlock.TextProperty, new Binding("Title") { Mode = BindingMode.OneWay });
            grid.Children.Add(title);

            var representation = new ContentControl { Focusable = false };
            Grid.SetRow(representation, 1);
            Grid.SetColumn(representation, 1);
            // Visibility follows the application-wide strings display mode through a converter,
            // not the step, so it applies to every step header alike.
            representation.Bind(Visual.IsVisibleProperty, new Binding
            {
                Source = ApplicationSettings.Default,
                Path = "StringsDisplayMode",
                Converter = this.FindResource("StringsDisplayModeConverter") as IValueConverter,
            });
            // The converter gets three values: the representation, the step itself, and the view
            // control named "scriptDocumentViewUserControl". That control is resolved through this
            // view's name scope, held by a weak reference. From these the converter builds the
            // displayed content.
            representation.Bind(ContentControl.ContentProperty, new MultiBinding
            {
                Converter = this.FindResource("StepRepresentationToTextBlockConverter") as IMultiValueConverter,
                Bindings =
                {
                    new Binding("Representation") { Mode = BindingMode.OneWay },
                    new Binding(".") { Mode = BindingMode.OneWay },
                    new Binding
                    {
                        ElementName = "scriptDocumentViewUserControl",
                        Mode = BindingMode.OneWay,
                        NameScope = new WeakReference<INameScope?>(Avalonia.Controls.NameScope.GetNameScope(this)),
                    },
                },
            });
            grid.Children.Add(representation);

            return grid;
        }
    }
}
