/*
 * Builds the Avalonia control theme for the flowchart's container node in code rather than in
 * XAML. Base setters give the node its background, border, opacity transition, empty-state text
 * and a template built by BuildContainerNodeTemplate. Nested styles then react to pseudo-classes
 * and properties such as hover, selection, execution, expansion, drag-over and nested breakpoints
 * or errors. Most of these styles restyle named parts inside that template, so the part names and
 * types must match it. The last rule halves RootGrid's opacity while the node has
 * :is-dragging-over-container.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Studio.Controls;
using UI.Controls;
using UI.Flowchart.ViewModels.StepNodes.Containers;

namespace Studio;

internal static partial class FlowchartThemes
{
    /// <summary>
    /// Returns a new ControlTheme on each call. The background resource is looked up at the moment
    /// of the call, so the theme should be built once the application's resources are loaded.
    /// </summary>
    public static ControlTheme CreateContainerNodeTheme()
    {
        // Unlike the other brushes, the background is looked up once with FindResource, not
        // through DynamicResourceExtension. It therefore does not follow later resource changes,
        // and it is null if Application.Current is null.
        return new ControlTheme(typeof(ContainerNode))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Application.Current?.FindResource("Background.Accent")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("DefaultContainerBrush")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0)),
                new Setter(Visual.ClipToBoundsProperty, false),
                new Setter(Visual.OpacityProperty, 1.0),
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new DoubleTransition
                    {
                        // 2,000,000 ticks of 100 ns each equals 0.2 s. Changes to the node's own
                        // Opacity animate over 200 ms. The template parts' opacity setters further
                        // down are not covered by this transition.
                        Property = Visual.OpacityProperty,
                        Duration = TimeSpan.FromTicks(2000000L)
                    }
                }),
                new Setter(ContainerNode.EmptyContainerTextProperty, Localization.UIElements.Flowchart_NoSteps),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ContainerNode>(BuildContainerNodeTemplate))
            },
            Children =
            {
                new Style(x => x.Nesting().Class(":pointerover"))
                {
                    // Within Children, a style listed later wins over an earlier one when both
                    // match. A hovered node that is also :selected or :step-executing therefore
                    // shows their SelectBorder look instead of this 1-pixel Divider.Primary
                    // border.
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Border>().Name("SelectBorder"))
                        {
                            // Hover gives the SelectBorder a uniform 1-pixel border in the divider
                            // colour.
                            Setters =
                            {
                                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Divider.Primary")),
                                new Setter(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0))
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().Class(":pointerover").Class(":is-effectively-enabled")
                    .Not(y => y.Class(":has-errors"))
                    .Not(y => y.Class(":has-warnings")))
                {
                    // This matches only an enabled, hovered node with neither :has-errors nor
                    // :has-warnings. A node with errors or warnings keeps its step index visible
                    // on hover, and its debug button is not raised.
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<EvvivioUiKitButton>().Name("PART_DebugButton"))
                        {
                            // On hover the debug button goes to full opacity while the step index
                            // border below drops to 0. The debug button effectively takes the
                            // index's place.
                            Setters =
                            {
                                new Setter(Visual.OpacityProperty, 1.0)
                            }
                        },
                        new Style(x => x.Nesting().Template().OfType<Border>().Name("StepIndexBorder"))
                        {
                            Setters =
                            {
                                new Setter(Visual.OpacityProperty, 0.0)
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().Class(":selected"))
                {
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Border>().Name("SelectBorder"))
                        {
                            // The thickness comes from the NodeSelectedBorderThickness resource,
                            // so it can be tuned without touching this code.
                            Setters =
                            {
                                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("UI.Brand")),
                                new Setter(Border.BorderThicknessProperty, new DynamicResourceExtension("NodeSelectedBorderThickness"))
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().Class(":step-executing"))
                {
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Border>().Name("SelectBorder"))
                        {
                            // This style comes after :selected, so a node that is both selected
                            // and executing shows the Semantic.Success border.
                            Setters =
                            {
                                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("Semantic.Success")),
                                new Setter(Border.BorderThicknessProperty, new DynamicResourceExtension("NodeExecutingBorderThickness"))
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().Not(y => y.Class(":expanded")).Template().OfType<Border>().Name("PART_HeaderBorder"))
                {
                    // The header's corners are rounded by 4 only while the node is collapsed. When
                    // :expanded is set, this setter stops applying and the header keeps whatever
                    // radius the template gives it.
                    Setters =
                    {
                        new Setter(Border.CornerRadiusProperty, new CornerRadius(4.0, 4.0, 4.0, 4.0))
                    }
                },
                new Style(x => x.Nesting().PropertyEquals(FlowchartItem<ContainerNodeViewModel>.IsDragOverProperty, true).Class(":drag-over-valid"))
                {
                    Setters =
                    {
                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("FG.Brand.Surface-01")),
                        new Setter(ContainerNode.EmptyContainerTextProperty, Localization.UIElements.Flowchart_AddSteps)
                    },
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Rectangle>().Name("ContentEmptyBorder"))
                        {
                            // During a valid drag-over, the empty-state rectangle and text turn
                            // UI.Brand, and the text becomes Flowchart_AddSteps. These parts only
                            // show when the expanded, no-children rule below also matches.
                            Setters =
                            {
                                new Setter(Shape.StrokeProperty, new DynamicResourceExtension("UI.Brand"))
                            }
                        },
                        new Style(x => x.Nesting().Template().OfType<TextBlock>().Name("ContentEmptyTextBlock"))
                        {
                            Setters =
                            {
                                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("UI.Brand"))
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().PropertyEquals(FlowchartItem<ContainerNodeViewModel>.IsDragOverProperty, true).Not(y => y.Class(":drag-over-valid")))
                {
                    // When the drag is over the node but :drag-over-valid is absent, the
                    // background turns Semantic.Red.Surface-01. The empty text stays
                    // Flowchart_NoSteps. The connector-attaching rule that follows comes later, so
                    // its background wins if both match.
                    Setters =
                    {
                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Semantic.Red.Surface-01"))
                    }
                },
                new Style(x => x.Nesting().Class(":is-any-connector-attaching-to-step"))
                {
                    Setters =
                    {
                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("FG.Brand.Surface-01"))
                    }
                },
                new Style(x => x.Nesting().Not(y => y.Class(":has-childs")).Class(":expanded"))
                {
                    // The empty-state parts are shown only for an expanded node without
                    // :has-childs. A collapsed node, or one with children, keeps the visibility
                    // its template sets.
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Rectangle>().Name("ContentEmptyBorder"))
                        {
                            // This setter only turns visibility on and never hides anything.
                            Setters =
                            {
                                new Setter(Visual.IsVisibleProperty, true)
                            }
                        },
                        new Style(x => x.Nesting().Template().OfType<TextBlock>().Name("ContentEmptyTextBlock"))
                        {
                            Setters =
                            {
                                new Setter(Visual.IsVisibleProperty, true)
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().PropertyEquals(Node<ContainerNodeViewModel>.IsAnyNestedChildHasBreakpointProperty, true).Not(y => y.Class(":expanded")))
                {
                    // The nested-breakpoint marker appears only while the node is collapsed. Once
                    // the node is expanded, its children are presumably visible themselves and
                    // this rule stops matching.
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Ellipse>().Name("NestedChildsBreakpointEllipse"))
                        {
                            // This pairs with the nested-error rule below: each indicator shows
                            // only for a collapsed node whose flag property is true.
                            Setters =
                            {
                                new Setter(Visual.IsVisibleProperty, true)
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().PropertyEquals(Node<ContainerNodeViewModel>.IsAnyNestedChildHasErrorProperty, true).Not(y => y.Class(":expanded")))
                {
                    // This mirrors the breakpoint rule, driven by IsAnyNestedChildHasErrorProperty
                    // and shown on the NestedChildsErrorRectangle instead.
                    Children =
                    {
                        new Style(x => x.Nesting().Template().OfType<Rectangle>().Name("NestedChildsErrorRectangle"))
                        {
                            // Both nested indicators are only made visible here. If the node is
                            // expanded or the flag is false, the rectangle falls back to the
                            // template's visibility.
                            Setters =
                            {
                                new Setter(Visual.IsVisibleProperty, true)
                            }
                        }
                    }
                },
                new Style(x => x.Nesting().Class(":is-dragging-over-container").Template().OfType<Grid>().Name("RootGrid"))
                {
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, 0.5)
                    }
                }
            }
        };
    }
}
