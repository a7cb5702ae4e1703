/*
 * Builds in code the look of two studio controls and one brush, and each Build returns a new
 * object without reading its service provider. The two themes set default property values and
 * install a template whose factory creates one named part and registers it in the name scope. They
 * also add nested styles that reach into that template by type and name to restyle the part on
 * pseudo-classes. The overlay brush paints a translucent rectangle, colored from a resource,
 * stretched over whatever it fills.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        private class FlowchartArrowTheme
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var theme = new ControlTheme(typeof(Studio.Controls.FlowchartArrow));
                // Fill and stroke come from the same dynamic resource, so they match until a style
                // overrides them, and they follow resource changes at runtime.
                theme.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Text.Tertiary")));
                theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Text.Tertiary")));
                // Clipping is off so the arrow head and stroke can draw past the control's bounds.
                theme.Add(new Setter(Visual.ClipToBoundsProperty, false));
                theme.Add(new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<Studio.Controls.FlowchartArrow>((_, scope) => FlowchartArrowTemplate.Build(scope))));

                // Matches PART_Arrow inside this control's template only while the control has
                // :selected; the name must equal the one registered in the template or the style
                // never applies.
                var selected = new Style(x => x.Nesting().Class(":selected").Template().OfType<Studio.Shapes.Arrow>().Name("PART_Arrow"));
                selected.Add(new Setter(Studio.Shapes.Arrow.FillProperty, new DynamicResourceExtension("UI.Brand")));
                selected.Add(new Setter(Studio.Shapes.Arrow.StrokeProperty, new DynamicResourceExtension("UI.Brand")));
                // Style setters outrank the Template-priority values set in the template, so this
                // 2 replaces the template's 1 while selected.
                selected.Add(new Setter(Studio.Shapes.Arrow.StrokeThicknessProperty, 2f));
                theme.Add(selected);

                // Hover thickens the stroke the same way but keeps the bound brushes, so hover and
                // selection differ only in color.
                var pointerOver = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Studio.Shapes.Arrow>().Name("PART_Arrow"));
                pointerOver.Add(new Setter(Studio.Shapes.Arrow.StrokeThicknessProperty, 2f));
                theme.Add(pointerOver);

                return theme;
            }

            private class FlowchartArrowTemplate
            {
                /// <summary>
                /// Creates the single arrow part for each templated instance and registers it so
                /// the nested styles can find it by name.
                /// </summary>
                public static Control Build(INameScope scope)
                {
                    var arrow = new Studio.Shapes.Arrow { Name = "PART_Arrow" };
                    scope.Register("PART_Arrow", arrow);
                    arrow.SetValue(Studio.Shapes.Arrow.ArrowHeadAngleProperty, 35f, BindingPriority.Template);
                    arrow.SetValue(Studio.Shapes.Arrow.ArrowHeadLengthProperty, 7f, BindingPriority.Template);
                    arrow.SetValue(Studio.Shapes.Arrow.ArrowHeadThicknessProperty, 6f, BindingPriority.Template);
                    arrow.SetValue(Studio.Shapes.Arrow.CornerRadiusProperty, 8f, BindingPriority.Template);
                    // Template bindings tie fill to Background and stroke to BorderBrush; the
                    // selected style sets the part's brushes directly instead.
                    arrow[!Studio.Shapes.Arrow.FillProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
                    arrow.SetValue(Studio.Shapes.Arrow.IsShowedProperty, true, BindingPriority.Template);
                    arrow.SetValue(Studio.Shapes.Arrow.MinimalStartEndPointsYAxisDistanceProperty, 0f, BindingPriority.Template);
                    arrow[!Studio.Shapes.Arrow.StrokeProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
                    arrow.SetValue(Studio.Shapes.Arrow.StrokeThicknessProperty, 1f, BindingPriority.Template);
                    return arrow;
                }
            }
        }

        /// <summary>
        /// The 1×1 grid gives the visual a size, and Stretch.Fill scales it to the painted area, so
        /// the 30% opacity Background.Default tint covers any size.
        /// </summary>
        private class OverlayBrush
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var rectangle = new Rectangle();
                rectangle[!Shape.FillProperty] = new DynamicResourceExtension("Background.Default");
                rectangle.Opacity = 0.3;

                var grid = new Grid { Width = 1d, Height = 1d };
                grid.Children.Add(rectangle);

                return new VisualBrush { Stretch = Stretch.Fill, Visual = grid };
            }
        }

        private class ArrowConnectorTheme
        {
            public static object Build(IServiceProvider serviceProvider)
            {
                var theme = new ControlTheme(typeof(Studio.Controls.ArrowConnector));
                // The connector's circle has a fixed 12×12 size.
                theme.Add(new Setter(Layoutable.WidthProperty, 12d));
                theme.Add(new Setter(Layoutable.HeightProperty, 12d));
                theme.Add(new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<Studio.Controls.ArrowConnector>((_, scope) => ArrowConnectorTemplate.Build(scope))));

                // Either hover or the :arrow-selected class highlights the ellipse with the same
                // stroke and fill resources.
                var highlighted = new Style(x => Selectors.Or(
                    x.Nesting().Class(":pointerover").Template().OfType<Ellipse>().Name("ellipse"),
                    x.Nesting().Class(":arrow-selected").Template().OfType<Ellipse>().Name("ellipse")));
                highlighted.Add(new Setter(Shape.StrokeProperty, new DynamicResourceExtension("UI.Brand")));
                highlighted.Add(new Setter(Shape.FillProperty, new DynamicResourceExtension("ArrowConnectorFillBrush")));
                theme.Add(highlighted);

                return theme;
            }

            private class ArrowConnectorTemplate
            {
                public static Control Build(INameScope scope)
                {
                    var ellipse = new Ellipse { Name = "ellipse" };
                    scope.Register("ellipse", ellipse);
                    // Default brushes are set at Template priority so the highlight style's
                    // setters take precedence over them.
                    ellipse.SetValue(Shape.FillProperty, (IBrush)new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
                    ellipse.SetValue(Shape.StrokeProperty, (IBrush)new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
                    ellipse.SetValue(Shape.StrokeThicknessProperty, 1.5, BindingPriority.Template);
                    return ellipse;
                }
            }
        }
    }
}
