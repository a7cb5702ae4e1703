/*
 * Builds a ContainerNode whose border brush follows its activity-type pseudo-class. A single style
 * matching ContainerNode holds eight nested rules, and each rule pairs one pseudo-class with a
 * brush resource key. Build creates the node and attaches the style between BeginInit and EndInit,
 * while BorderBrushStyle produces each nested rule.
 */
#pragma warning disable 1416
#pragma warning disable 414
using System;
namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        private partial class XamlClosure_39
        {
            private partial class XamlClosure_40
            {
                private class XamlClosure_42
                {
                    public static object Build(global::System.IServiceProvider c)
                    {
                        var root = new global::Studio.Controls.ContainerNode();
                        ((global::System.ComponentModel.ISupportInitialize)root).BeginInit();
                        var containerStyle = new global::Avalonia.Styling.Style
                        {
                            // This outer selector matches any ContainerNode, and the nested rules
                            // below narrow it by pseudo-class.
                            Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Studio.Controls.ContainerNode))
                        };
                        containerStyle.Add(BorderBrushStyle(":activity-type-loop", "LoopContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-condition", "ConditionContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-if-true", "IfTrueContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-else-if", "ElseIfContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-if-false", "IfFalseContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-switch", "SwitchContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-case", "CaseContainerBrush"));
                        containerStyle.Add(BorderBrushStyle(":activity-type-default-case", "DefaultCaseContainerBrush"));
                        root.Styles.Add(containerStyle);
                        ((global::System.ComponentModel.ISupportInitialize)root).EndInit();
                        return root;
                    }

                    private static global::Avalonia.Styling.Style BorderBrushStyle(string pseudoClass, string resourceKey)
                    {
                        var style = new global::Avalonia.Styling.Style
                        {
                            // Nesting stands for the parent selector. With ":activity-type-loop",
                            // the rule therefore matches a ContainerNode carrying that
                            // pseudo-class, and the leading colon makes Class test a pseudo-class
                            // rather than a style class.
                            Selector = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.Nesting(null), pseudoClass)
                        };
                        // The dynamic resource looks up resourceKey in the resources in scope at
                        // runtime and follows later changes to that resource.
                        style.Add(new global::Avalonia.Styling.Setter(
                            global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty,
                            new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(resourceKey)));
                        return style;
                    }
                }
            }
        }
    }
}
