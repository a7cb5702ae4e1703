#pragma warning disable 1591

using System.ComponentModel;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Studio.Controls;

namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        private partial class XamlClosure_39
        {
            private partial class XamlClosure_40
            {
                private class XamlClosure_43
                {
                    public static object Build(System.IServiceProvider serviceProvider)
                    {
                        var arrow = new FlowchartArrow();
                        ((ISupportInitialize)arrow).BeginInit();
                        arrow.Styles.Add(new Style(x => x.OfType(typeof(FlowchartArrow)))
                        {
                            Children =
                            {
                                new Style(x => x.Nesting().Class(":internal-header-arrow"))
                                {
                                    Setters =
                                    {
                                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("RedSend")),
                                        new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("RedSend")),
                                    },
                                    Children =
                                    {
                                        new Style(x => x.Nesting().Class(":activity-type-loop"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("FrostySky")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("FrostySky")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-condition"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("CornflowerBlue")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("CornflowerBlue")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-if-true"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Aquamarine")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Aquamarine")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-else-if"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("YellowIvory")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("YellowIvory")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-if-false"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Blush")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Blush")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-switch"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("CornflowerBlue")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("CornflowerBlue")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-case"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Aquamarine")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Aquamarine")),
                                            }
                                        },
                                        new Style(x => x.Nesting().Class(":activity-type-default-case"))
                                        {
                                            Setters =
                                            {
                                                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("YellowIvory")),
                                                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("YellowIvory")),
                                            }
                                        },
                                    }
                                },
                                new Style(x => x.Nesting().Class(":go-to-condition-true"))
                                {
                                    Setters =
                                    {
                                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Text.Semantic.Success")),
                                        new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Text.Semantic.Success")),
                                    }
                                },
                                new Style(x => x.Nesting().Class(":go-to-condition-false"))
                                {
                                    Setters =
                                    {
                                        new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Stroke.Semantic.Negative")),
                                        new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Stroke.Semantic.Negative")),
                                    }
                                },
                            }
                        });
                        ((ISupportInitialize)arrow).EndInit();
                        return arrow;
                    }
                }

                private class XamlClosure_44
                {
                    public static object Build(System.IServiceProvider serviceProvider)
                    {
                        var connector = new ArrowConnector();
                        ((ISupportInitialize)connector).BeginInit();
                        ((ISupportInitialize)connector).EndInit();
                        return connector;
                    }
                }
            }
        }
    }
}
#pragma warning restore 1591
