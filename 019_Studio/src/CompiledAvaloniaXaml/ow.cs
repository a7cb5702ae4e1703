/*
 * Builds a control template's visual tree in code: a grid holding a two-layer rounded border, a
 * small marker ellipse, a flag icon, a centred localized label and four corner resize thumbs.
 * Build creates each child, adds it to the grid, sets its layout and look, and closes its init
 * before the grid's own EndInit. Almost every value is set at Template priority through the shared
 * constant. The thumbs are named and registered in the name scope taken from the service provider,
 * so the owning control can find them by their PART_ names. Theme values read from static
 * resources pass through DynamicSetter_1, which accepts a binding, a ControlTheme or null.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        private partial class XamlClosure_56
        {
            private class XamlClosure_57
            {
                /// <summary>
                /// Avalonia ranks Template above Style but below LocalValue, so style setters
                /// cannot replace these values while a local value set on an element can.
                /// </summary>
                private const BindingPriority TemplatePriority = BindingPriority.Template;

                public static object Build(IServiceProvider svp)
                {
                    // The scope is null when svp is null or offers no INameScope; AddResizeThumb
                    // then skips registration through its null-conditional call.
                    var nameScope = svp?.GetService(typeof(INameScope)) as INameScope;

                    var grid = new Grid();
                    grid.BeginInit();
                    // A plain Binding with no source resolves the IsEffectivelyEnabled path
                    // against the grid's data context.
                    grid[!InputElement.IsEnabledProperty] = new Binding("IsEffectivelyEnabled");

                    // The first column is Auto so it fits only the flag icon; the second keeps the
                    // default star width and takes the rest for the label.
                    var firstColumn = new ColumnDefinition();
                    firstColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto, TemplatePriority);
                    grid.ColumnDefinitions.Add(firstColumn);
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());

                    var outerBorder = new Border();
                    outerBorder.BeginInit();
                    // Added first and spanning both columns, the border sits behind every later
                    // child, which Avalonia draws on top in collection order.
                    grid.Children.Add(outerBorder);
                    outerBorder.SetValue(Grid.ColumnProperty, 0, TemplatePriority);
                    outerBorder.SetValue(Grid.ColumnSpanProperty, 2, TemplatePriority);
                    outerBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4), TemplatePriority);
                    // If the resource is not a binding, a ControlTheme or null, DynamicSetter_1
                    // throws InvalidCastException and the build fails.
                    DynamicSetters_58.DynamicSetter_1(outerBorder, TemplatePriority,
                        new StaticResourceExtension("ShadowOuterBorderStyle").ProvideValue(svp));

                    var innerBorder = new Border();
                    innerBorder.BeginInit();
                    outerBorder.Child = innerBorder;
                    // TemplateBinding takes the brushes from the templated control, so setting
                    // Background or BorderBrush on that control repaints this inner border.
                    innerBorder[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
                    innerBorder[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
                    innerBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1), TemplatePriority);
                    innerBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4), TemplatePriority);
                    DynamicSetters_58.DynamicSetter_1(innerBorder, TemplatePriority,
                        new StaticResourceExtension("ShadowInnerBorderStyle").ProvideValue(svp));
                    // Init is closed inner first, then outer, matching how the borders nest.
                    innerBorder.EndInit();
                    outerBorder.EndInit();

                    var breakPointMarker = new Ellipse();
                    breakPointMarker.BeginInit();
                    grid.Children.Add(breakPointMarker);
                    breakPointMarker.SetValue(Grid.ColumnProperty, 0, TemplatePriority);
                    breakPointMarker.SetValue(Grid.ColumnSpanProperty, 2, TemplatePriority);
                    breakPointMarker.SetValue(Layoutable.WidthProperty, 10.0, TemplatePriority);
                    breakPointMarker.SetValue(Layoutable.HeightProperty, 10.0, TemplatePriority);
                    // A 10-wide ellipse with a left margin of -5 spans x from -5 to 5, so its
                    // centre sits on the grid's left edge.
                    breakPointMarker.SetValue(Layoutable.MarginProperty, new Thickness(-5, 0, 0, 0), TemplatePriority);
                    breakPointMarker.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, TemplatePriority);
                    breakPointMarker.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, TemplatePriority);
                    breakPointMarker.Bind(Shape.FillProperty,
                        breakPointMarker.GetResourceObservable("Stroke.Semantic.Negative"), TemplatePriority);
                    // Visibility is read from the templated parent's ViewModel.Step.HaveBreakPoint
                    // rather than from the data context, so the marker shows only when that flag
                    // is true.
                    breakPointMarker[!Visual.IsVisibleProperty] = new Binding("ViewModel.Step.HaveBreakPoint")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    };
                    breakPointMarker.EndInit();

                    var flagIcon = new PathIcon();
                    flagIcon.BeginInit();
                    grid.Children.Add(flagIcon);
                    flagIcon.SetValue(Grid.RowProperty, 0, TemplatePriority);
                    flagIcon.SetValue(Grid.ColumnProperty, 0, TemplatePriority);
                    flagIcon.SetValue(Layoutable.MarginProperty, new Thickness(16, 12, 8, 12), TemplatePriority);
                    flagIcon.Classes.Add("icon");
                    flagIcon.Classes.Add("start-flag");
                    flagIcon.Bind(TemplatedControl.ForegroundProperty,
                        flagIcon.GetResourceObservable("Shapes.Semantic.Attention"), TemplatePriority);
                    // The icon starts invisible; a value of higher priority than Template, such as
                    // a local value, is needed to show it.
                    flagIcon.SetValue(Visual.IsVisibleProperty, false, TemplatePriority);
                    flagIcon.EndInit();

                    var label = new TextBlock();
                    label.BeginInit();
                    grid.Children.Add(label);
                    label.SetValue(Grid.RowProperty, 0, TemplatePriority);
                    label.SetValue(Grid.ColumnProperty, 1, TemplatePriority);
                    label.SetValue(Layoutable.MarginProperty, new Thickness(12, 8, 12, 8), TemplatePriority);
                    label.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, TemplatePriority);
                    label.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, TemplatePriority);
                    label.Classes.Add("semibold");
                    label.Classes.Add("size-16");
                    label.Bind(TextBlock.ForegroundProperty,
                        label.GetResourceObservable("Shapes.Semantic.Attention"), TemplatePriority);
                    // The text is a fixed localized string assigned once, not a binding, so it
                    // does not change after the template is built.
                    label.SetValue(TextBlock.TextProperty,
                        global::Studio.Localization.UIElements.Flowchart_EndOfProcess_Label, TemplatePriority);
                    label.EndInit();

                    // Each negative margin pushes a thumb 5 px past its corner on both axes, and
                    // the cursor matches the corner it resizes.
                    AddResizeThumb(grid, nameScope, "PART_TopLeftResizeThumb", new Thickness(-5, -5, 0, 0),
                        HorizontalAlignment.Left, VerticalAlignment.Top, StandardCursorType.TopLeftCorner);
                    AddResizeThumb(grid, nameScope, "PART_TopRightResizeThumb", new Thickness(0, -5, -5, 0),
                        HorizontalAlignment.Right, VerticalAlignment.Top, StandardCursorType.TopRightCorner);
                    AddResizeThumb(grid, nameScope, "PART_BottomLeftResizeThumb", new Thickness(-5, 0, 0, -5),
                        HorizontalAlignment.Left, VerticalAlignment.Bottom, StandardCursorType.BottomLeftCorner);
                    AddResizeThumb(grid, nameScope, "PART_BottomRightResizeThumb", new Thickness(0, 0, -5, -5),
                        HorizontalAlignment.Right, VerticalAlignment.Bottom, StandardCursorType.BottomRightCorner);

                    grid.EndInit();
                    return grid;
                }

                /// <summary>
                /// No column is set, so each thumb stays in column 0 and spans both columns through
                /// ColumnSpan 2, reaching either edge of the grid.
                /// </summary>
                private static void AddResizeThumb(Grid grid, INameScope nameScope, string name, Thickness margin,
                    HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, StandardCursorType cursor)
                {
                    var thumb = new Thumb();
                    thumb.BeginInit();
                    grid.Children.Add(thumb);
                    thumb.Name = name;
                    // Registration uses the same string as Name, so a lookup by that PART_ name in
                    // the template scope returns this thumb.
                    nameScope?.Register(name, thumb);
                    thumb.SetValue(Grid.ColumnSpanProperty, 2, TemplatePriority);
                    thumb.SetValue(Layoutable.MarginProperty, margin, TemplatePriority);
                    thumb.SetValue(Layoutable.HorizontalAlignmentProperty, horizontalAlignment, TemplatePriority);
                    thumb.SetValue(Layoutable.VerticalAlignmentProperty, verticalAlignment, TemplatePriority);
                    thumb.Classes.Add("resize");
                    thumb.SetValue(InputElement.CursorProperty, new Cursor(cursor), TemplatePriority);
                    // All four thumbs start invisible at Template priority, like the flag icon.
                    thumb.SetValue(Visual.IsVisibleProperty, false, TemplatePriority);
                    thumb.EndInit();
                }

                private class DynamicSetters_58
                {
                    /// <summary>
                    /// Checks run in order: binding, then ControlTheme, then null; a binding is
                    /// attached without the priority d, while the other two cases use d.
                    /// </summary>
                    public static void DynamicSetter_1(StyledElement c, BindingPriority d, object e)
                    {
                        if (e is IBinding binding)
                        {
                            c.Bind(StyledElement.ThemeProperty, binding);
                            return;
                        }

                        if (e is ControlTheme typedValue)
                        {
                            c.SetValue(StyledElement.ThemeProperty, typedValue, d);
                            return;
                        }

                        if (e is null)
                        {
                            // The cast of null is needed only to pick the ControlTheme overload;
                            // it sets Theme to null at priority d.
                            c.SetValue(StyledElement.ThemeProperty, (ControlTheme)e, d);
                            return;
                        }

                        // Any other resource type, such as a plain Style, is rejected here rather
                        // than silently ignored.
                        throw new InvalidCastException();
                    }
                }
            }
        }
    }
}
