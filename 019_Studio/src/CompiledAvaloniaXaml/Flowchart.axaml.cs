/*
 * Builds two flowchart controls in code. The first is a NodeConnector whose style tree maps
 * pseudo-classes to background and border brushes taken from dynamic resources. The second is a
 * PathGraphNode with nothing configured. Each control is created between BeginInit and EndInit and
 * returned as an object.
 */
using System;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Studio.Controls;

namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        private class FlowchartStyles
        {
            private class Previews
            {
                private class NodeConnectorPreview
                {
                    public static object Build(IServiceProvider serviceProvider)
                    {
                        var connector = new NodeConnector();
                        // Style setup happens inside the BeginInit/EndInit window, so the
                        // connector finishes initializing with its styles already attached.
                        connector.BeginInit();

                        // Selectors chain through nesting. A connector with only
                        // :internal-header-connector uses RedSend. One that also has
                        // :activity-type-loop matches the nested FrostySky style.
                        var headerConnectorStyle = CreateBrushStyle(":internal-header-connector", "RedSend");
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-loop", "FrostySky"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-condition", "CornflowerBlue"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-if-true", "Aquamarine"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-else-if", "YellowIvory"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-if-false", "Blush"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-switch", "CornflowerBlue"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-case", "Aquamarine"));
                        headerConnectorStyle.Children.Add(CreateBrushStyle(":activity-type-default-case", "YellowIvory"));

                        var connectorStyle = new Style(x => x.OfType(typeof(NodeConnector)));
                        connectorStyle.Children.Add(headerConnectorStyle);
                        // These sit directly under the NodeConnector style, so they match the
                        // go-to pseudo-classes whether or not the header pseudo-class is set.
                        connectorStyle.Children.Add(CreateBrushStyle(":go-to-condition-true", "Text.Semantic.Success"));
                        connectorStyle.Children.Add(CreateBrushStyle(":go-to-condition-false", "Stroke.Semantic.Negative"));

                        connector.Styles.Add(connectorStyle);
                        connector.EndInit();
                        return connector;
                    }

                    private static Style CreateBrushStyle(string pseudoClass, string resourceKey)
                    {
                        // Nesting() anchors the selector to the enclosing style, and the leading
                        // colon makes Class match a pseudo-class, so each call narrows its
                        // parent's match.
                        var style = new Style(x => x.Nesting().Class(pseudoClass));
                        // Background and border read the same key, so both follow a resource
                        // change together.
                        style.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(resourceKey)));
                        style.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(resourceKey)));
                        return style;
                    }
                }

                private class PathGraphNodePreview
                {
                    public static object Build(IServiceProvider serviceProvider)
                    {
                        var node = new PathGraphNode();
                        node.BeginInit();
                        // No properties or styles are set, so the node keeps its defaults.
                        node.EndInit();
                        return node;
                    }
                }
            }
        }
    }
}
