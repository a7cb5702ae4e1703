/*
 * Builds a control theme for flowchart comment nodes. The theme is based on the theme stored under
 * the SingleNode type key, targets CommentNode and holds one setter that replaces the Template
 * property. The outer Build creates the theme at once. The template's visual tree is made by the
 * nested Build each time the template is applied, so every CommentNode gets its own Grid. Both
 * builders open a context tied to the Flowchart.axaml resource and keep a stack of parents: each
 * object is pushed before its properties are set and popped afterward, so markup extensions can
 * see what they are applied to. The template Grid holds a bordered backdrop, a breakpoint dot, a
 * multi-line comment box that ignores the pointer, a hidden text block bound to the view model's
 * ZIndex, and four hidden corner resize thumbs whose names are registered for lookup.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Styling;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Media.Fonts;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Media.TextFormatting;
using Avalonia.Media.TextFormatting.Unicode;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml
{
    public partial class ow
    {
        /// <summary>
        /// Pairs the theme builder with the nested template builder. Neither class keeps instance
        /// state; all work happens in the static Build methods, and each call builds fresh objects.
        /// </summary>
        class XamlClosure_59
        {
            /// <summary>
            /// Returns a new ControlTheme on each call. param supplies services such as the root
            /// object provider and may be null; in that case the root lookup below is skipped and
            /// ctx.RootObject is left unset.
            /// </summary>
            public static object Build(global::System.IServiceProvider param)
            {
                // The context carries the service provider, an object array holding pf.Singleton,
                // and the URI of the resource this content belongs to. The matching builder for
                // the template tree creates its own context with the same arguments.
                XamlIlContext.Context<global::Avalonia.Styling.Styles> ctx = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(param, new object[]
                {
                    pf.Singleton
                }, "avares://Studio/Styles/Flowchart.axaml");
                object rootObject;
                // The context learns its root only when a provider is given and it offers
                // IRootObjectProvider. The cast to Styles throws InvalidCastException if that root
                // is of another type.
                if ((param) != null)
                {
                    rootObject = param.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                    if (rootObject != null)
                    {
                        rootObject = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)rootObject).RootObject;
                        ctx.RootObject = (global::Avalonia.Styling.Styles)rootObject;
                    }
                }
                // The theme is both the returned object and the first parent on the stack. Every
                // PushParent below is matched by a PopParent, ending with the pop for this theme
                // just before the return.
                global::Avalonia.Styling.ControlTheme __root = new global::Avalonia.Styling.ControlTheme();
                global::Avalonia.Styling.ControlTheme obj = __root;
                ctx.PushParent(obj);
                global::Avalonia.Styling.ControlTheme __0 = obj;
                global::Avalonia.Styling.ControlTheme control0 = __0;
                // BasedOn is looked up by type key. The theme registered under the SingleNode type
                // is fetched once here, not tracked afterward, so CommentNode inherits that
                // theme's setters and this theme only overrides the Template.
                global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension staticResourceExtension0 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension((object)typeof(global::Studio.Controls.SingleNode));
                XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam0 = ctx;
                // ProvideTargetProperty is set only around the ProvideValue call and reset to null
                // right after, so the next extension does not see a stale target. The value from
                // XamlIlHelpers.dsi() is used as it stands.
                ctx.ProvideTargetProperty = XamlIlHelpers.dsi();
                object childValue0 = staticResourceExtension0.ProvideValue(contextParam0);
                ctx.ProvideTargetProperty = null;
                
                // The cast assumes the resource under that key is a ControlTheme. Any other type
                // throws InvalidCastException here, while the theme is being built rather than
                // when it is applied.
                control0.BasedOn = (global::Avalonia.Styling.ControlTheme)childValue0;
                __0.TargetType = typeof(global::Studio.Controls.CommentNode);
                // The theme holds a single setter, for TemplateProperty. The setter is pushed as a
                // parent while its template value is made, and it is added to the theme only after
                // that value is complete.
                global::Avalonia.Styling.Setter Avalonia_Styling_Setter0 = new global::Avalonia.Styling.Setter();
                global::Avalonia.Styling.Setter control1 = Avalonia_Styling_Setter0;
                ctx.PushParent(control1);
                control1.Property = (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                global::Avalonia.Styling.Setter obj0 = control1;
                global::Avalonia.Markup.Xaml.Templates.ControlTemplate Avalonia_Markup_Xaml_Templates_ControlTemplate0 = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
                global::Avalonia.Markup.Xaml.Templates.ControlTemplate __1 = Avalonia_Markup_Xaml_Templates_ControlTemplate0;
                ctx.PushParent(__1);
                __1.TargetType = typeof(global::Studio.Controls.CommentNode);
                // Content wraps XamlClosure_60.Build in a deferred factory that is also handed
                // ctx. The Grid tree is therefore not created now but each time the template is
                // applied to a CommentNode, so no two nodes share controls.
                __1.Content = (global::System.Func<global::System.IServiceProvider, object>)(XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>(XamlClosure_60.Build, ctx));
                // The pops unwind in reverse order of the pushes: first the template, then the
                // setter, and finally the theme pushed at the start.
                ctx.PopParent();
                obj0.Value = (object)Avalonia_Markup_Xaml_Templates_ControlTemplate0;
                ctx.PopParent();
                control0.Add(Avalonia_Styling_Setter0);
                ctx.PopParent();
                return __root;
            }

            /// <summary>
            /// Builds the visual tree of the CommentNode template. It is a Grid with one row and
            /// two columns: the left column has the default star width and the right one is Auto.
            /// </summary>
            class XamlClosure_60
            {
                /// <summary>
                /// Called through the deferred factory whenever the template is applied. It returns
                /// the Grid only after EndInit has run on every child and on the Grid itself.
                /// </summary>
                public static object Build(global::System.IServiceProvider param)
                {
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> ctx = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(param, new object[]
                    {
                        pf.Singleton
                    }, "avares://Studio/Styles/Flowchart.axaml");
                    object rootObject;
                    // Same root lookup as in the outer Build; the root found becomes
                    // ctx.RootObject for this template build. After that, rootObject is reused
                    // below only as a temporary for registering names.
                    if ((param) != null)
                    {
                        rootObject = param.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                        if (rootObject != null)
                        {
                            rootObject = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)rootObject).RootObject;
                            ctx.RootObject = (global::Avalonia.Styling.Styles)rootObject;
                        }
                    }
                    // The Grid is stored as the context's intermediate root before anything else
                    // is built. Its BeginInit is held open until the very end, so the Grid
                    // finishes initializing only after all its children are configured.
                    ctx.IntermediateRoot = new global::Avalonia.Controls.Grid();
                    object __self = ctx.IntermediateRoot;
                    ((global::System.ComponentModel.ISupportInitialize)__self).BeginInit();
                    global::Avalonia.Controls.Grid obj = (global::Avalonia.Controls.Grid)__self;
                    ctx.PushParent(obj);
                    object __0 = __self;
                    global::Avalonia.Controls.Grid control0 = obj;
                    ((global::Avalonia.StyledElement)obj).Name = "RootGrid";
                    // rootObject now holds the element to register. The same is done for each
                    // later named part, placing RootGrid and the PART_ elements in the template's
                    // name scope so they can be found by name.
                    rootObject = obj;
                    ctx.AvaloniaNameScope.Register("RootGrid", rootObject);
                    // The first ColumnDefinition keeps the default star width, so it takes
                    // whatever width the Auto column leaves over.
                    global::Avalonia.Controls.Grid control1 = control0;
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)control1.ColumnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition());
                    global::Avalonia.Controls.ColumnDefinitions control2 = control1.ColumnDefinitions;
                    // The second column is Auto and sizes to its content. The only element placed
                    // in it is the TextBlock, which starts hidden, so this column measures to zero
                    // while it stays hidden. For example, a node 200 wide gives all 200 to the
                    // left column.
                    global::Avalonia.Controls.ColumnDefinition Avalonia_Controls_ColumnDefinition0 = new global::Avalonia.Controls.ColumnDefinition();
                    ((global::Avalonia.AvaloniaObject)Avalonia_Controls_ColumnDefinition0).SetValue<global::Avalonia.Controls.GridLength>(global::Avalonia.Controls.ColumnDefinition.WidthProperty, new global::Avalonia.Controls.GridLength(0d, global::Avalonia.Controls.GridUnitType.Auto), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)control2).Add(Avalonia_Controls_ColumnDefinition0);
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.RowDefinition>)control0.RowDefinitions).Add(new global::Avalonia.Controls.RowDefinition());
                    // Each child is built in the same order: create, BeginInit, add to Children,
                    // set properties, EndInit. The element is therefore already in the Grid while
                    // its values are applied, and its initialization completes only after the last
                    // value.
                    global::Avalonia.Controls.Controls controls0 = ((global::Avalonia.Controls.Panel)control0).Children;
                    global::Avalonia.Controls.Border Avalonia_Controls_Border0 = new global::Avalonia.Controls.Border();
                    global::Avalonia.Controls.Border control3 = Avalonia_Controls_Border0;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Border0).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls0).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Border0);
                    // The Border sits in column 0 and spans both columns with a corner radius of
                    // 4. It comes first in Children, so the elements added after it are drawn on
                    // top of it.
                    global::Avalonia.Controls.Border obj0 = control3;
                    global::Avalonia.Controls.Border control4 = control3;
                    ((global::Avalonia.AvaloniaObject)control4).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnProperty, 0, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control4).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
                    // Background, BorderBrush and BorderThickness follow the CommentNode's own
                    // values through template bindings, so setting these on the node restyles this
                    // Border. The fixed values in this template are set at Template priority, so a
                    // local value set on a part takes precedence over them.
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control4, (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Border.BackgroundProperty, new global::Avalonia.Data.TemplateBinding((global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue(), (object)null);
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control4, (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Border.BorderBrushProperty, new global::Avalonia.Data.TemplateBinding((global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty).ProvideValue(), (object)null);
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control4, (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Border.BorderThicknessProperty, new global::Avalonia.Data.TemplateBinding((global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty).ProvideValue(), (object)null);
                    ((global::Avalonia.AvaloniaObject)control4).SetValue<global::Avalonia.CornerRadius>(global::Avalonia.Controls.Border.CornerRadiusProperty, new global::Avalonia.CornerRadius(4d, 4d, 4d, 4d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::System.ComponentModel.ISupportInitialize)obj0).EndInit();
                    global::Avalonia.Controls.Controls controls1 = ((global::Avalonia.Controls.Panel)control0).Children;
                    // A 10 by 10 ellipse marks a breakpoint. It is pinned to the top-left with a
                    // margin of 2 on the left and top. With no Grid.Column set, it lands in column
                    // 0.
                    global::Avalonia.Controls.Shapes.Ellipse Avalonia_Controls_Shapes_Ellipse0 = new global::Avalonia.Controls.Shapes.Ellipse();
                    global::Avalonia.Controls.Shapes.Ellipse control5 = Avalonia_Controls_Shapes_Ellipse0;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Shapes_Ellipse0).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls1).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Shapes_Ellipse0);
                    global::Avalonia.Controls.Shapes.Ellipse obj1 = control5;
                    global::Avalonia.Controls.Shapes.Ellipse control6 = control5;
                    // The ellipse is pushed as a parent because its fill and visibility come from
                    // markup extensions that ask for their target while their values are produced.
                    ctx.PushParent(control6);
                    control5 = control6;
                    ((global::Avalonia.AvaloniaObject)control5).SetValue<double>(global::Avalonia.Layout.Layoutable.WidthProperty, 10d, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control5).SetValue<double>(global::Avalonia.Layout.Layoutable.HeightProperty, 10d, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control5).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(2d, 2d, 0d, 0d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control5).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Left, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control5).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Top, global::Avalonia.Data.BindingPriority.Template);
                    global::Avalonia.Controls.Shapes.Ellipse control7 = control5;
                    global::Avalonia.StyledProperty<global::Avalonia.Media.IBrush> styledProperty = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                    // Fill uses the resource key Stroke.Semantic.Negative as a dynamic resource.
                    // The dot therefore follows later changes to that resource, such as a theme
                    // switch, instead of keeping the brush found now.
                    global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension0 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((object)"Stroke.Semantic.Negative");
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam0 = ctx;
                    ctx.ProvideTargetProperty = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                    global::Avalonia.Data.IBinding iBinding0 = dynamicResourceExtension0.ProvideValue(contextParam0);
                    ctx.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control7, (global::Avalonia.AvaloniaProperty)styledProperty, iBinding0, (object)null);
                    global::Avalonia.StyledProperty<bool> styledProperty0 = global::Avalonia.Visual.IsVisibleProperty;
                    // IsVisible is bound by reflection to ViewModel.Step.HaveBreakPoint on the
                    // templated CommentNode. The path is resolved at runtime, so a renamed
                    // property shows up as a binding error when the template is used, not as a
                    // build error.
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension reflectionBindingExtension0 = new global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension("ViewModel.Step.HaveBreakPoint");
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension control8 = reflectionBindingExtension0;
                    // The binding extension is pushed as a parent while its RelativeSource is
                    // produced. It is popped before the binding itself is created from it.
                    ctx.PushParent(control8);
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension control9 = control8;
                    // TemplatedParent makes the binding's source the CommentNode this template is
                    // applied to, not the inherited DataContext.
                    global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension Avalonia_Markup_Xaml_MarkupExtensions_RelativeSourceExtension0 = new global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension(global::Avalonia.Data.RelativeSourceMode.TemplatedParent);
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam1 = ctx;
                    // The target handed to the RelativeSource extension is the value from
                    // XamlIlHelpers.dsf(), used as it stands and cleared right after.
                    ctx.ProvideTargetProperty = XamlIlHelpers.dsf();
                    global::Avalonia.Data.RelativeSource relativeSource0 = Avalonia_Markup_Xaml_MarkupExtensions_RelativeSourceExtension0.ProvideValue(contextParam1);
                    ctx.ProvideTargetProperty = null;
                    control9.RelativeSource = relativeSource0;
                    ctx.PopParent();
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam2 = ctx;
                    ctx.ProvideTargetProperty = global::Avalonia.Visual.IsVisibleProperty;
                    // ProvideValue combines the path and the relative source into a Binding.
                    // IsVisibleProperty is the target it sees, and the binding is then attached to
                    // the ellipse.
                    global::Avalonia.Data.Binding iBinding1 = reflectionBindingExtension0.ProvideValue(contextParam2);
                    ctx.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control5, (global::Avalonia.AvaloniaProperty)styledProperty0, (global::Avalonia.Data.IBinding)iBinding1, (object)null);
                    // Closes the push of the ellipse, so the Grid is again the current parent
                    // before the TextBox is built.
                    ctx.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)obj1).EndInit();
                    global::Avalonia.Controls.Controls controls2 = ((global::Avalonia.Controls.Panel)control0).Children;
                    // The TextBox shows the comment text. It has a margin of 4 on every side,
                    // which insets it from the Border, and it stretches both ways in column 0,
                    // with its content stretched vertically as well.
                    global::Avalonia.Controls.TextBox Avalonia_Controls_TextBox0 = new global::Avalonia.Controls.TextBox();
                    global::Avalonia.Controls.TextBox control10 = Avalonia_Controls_TextBox0;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_TextBox0).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls2).Add((global::Avalonia.Controls.Control)Avalonia_Controls_TextBox0);
                    global::Avalonia.Controls.TextBox obj2 = control10;
                    global::Avalonia.Controls.TextBox control11 = control10;
                    // The box is pushed because its foreground comes from a dynamic resource. Its
                    // fixed values are set at Template priority: AcceptsReturn makes Enter insert
                    // a line break, the border thickness is zero, and the font is 11 with normal
                    // style and weight. The commentTextBox class lets styles select this box.
                    ctx.PushParent(control11);
                    control10 = control11;
                    ((global::Avalonia.StyledElement)control10).Name = "PART_CommentTextBox";
                    // Registered as PART_CommentTextBox in the template's name scope, so the box
                    // can be found by that name.
                    rootObject = control10;
                    ctx.AvaloniaNameScope.Register("PART_CommentTextBox", rootObject);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(4d, 4d, 4d, 4d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Stretch, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Stretch, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Controls.TextBox.VerticalContentAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Stretch, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<bool>(global::Avalonia.Controls.TextBox.AcceptsReturnProperty, true, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Media.IBrush>(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, (global::Avalonia.Media.IBrush)new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215u), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Thickness>(global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty, new global::Avalonia.Thickness(0d, 0d, 0d, 0d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.StyledElement)control10).Classes.Add("commentTextBox");
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<double>(global::Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, 11d, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Media.FontStyle>(global::Avalonia.Controls.Primitives.TemplatedControl.FontStyleProperty, global::Avalonia.Media.FontStyle.Normal, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Media.FontWeight>(global::Avalonia.Controls.Primitives.TemplatedControl.FontWeightProperty, global::Avalonia.Media.FontWeight.Normal, global::Avalonia.Data.BindingPriority.Template);
                    global::Avalonia.Controls.TextBox control12 = control10;
                    global::Avalonia.StyledProperty<global::Avalonia.Media.IBrush> styledProperty1 = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
                    // Foreground tracks the CommentariesBrush resource dynamically, like the
                    // ellipse fill, so the comment text changes colour when that resource changes.
                    global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension1 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension((object)"CommentariesBrush");
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam3 = ctx;
                    ctx.ProvideTargetProperty = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
                    global::Avalonia.Data.IBinding iBinding2 = dynamicResourceExtension1.ProvideValue(contextParam3);
                    ctx.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control12, (global::Avalonia.AvaloniaProperty)styledProperty1, iBinding2, (object)null);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<bool>(global::Avalonia.Input.InputElement.IsHitTestVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Media.TextAlignment>(global::Avalonia.Controls.TextBox.TextAlignmentProperty, global::Avalonia.Media.TextAlignment.Left, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<global::Avalonia.Media.TextWrapping>(global::Avalonia.Controls.TextBox.TextWrappingProperty, global::Avalonia.Media.TextWrapping.WrapWithOverflow, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control10).SetValue<string>(global::Avalonia.Controls.TextBox.WatermarkProperty, global::Studio.Localization.UIElements.CommentStep_Watermark, global::Avalonia.Data.BindingPriority.Template);
                    // Before this pop, hit testing is turned off so pointer input passes through
                    // the box to the elements beneath it. The text is left-aligned and uses
                    // WrapWithOverflow, which breaks lines at word boundaries and lets a single
                    // word wider than the box overflow. The watermark is read once from
                    // UIElements.CommentStep_Watermark, so a later change there does not update an
                    // existing box.
                    ctx.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)obj2).EndInit();
                    global::Avalonia.Controls.Controls controls3 = ((global::Avalonia.Controls.Panel)control0).Children;
                    // A TextBlock placed in the Auto column 1 and set hidden at Template priority.
                    // Its Text is bound to the node's view model ZIndex, and while it stays hidden
                    // it takes no width.
                    global::Avalonia.Controls.TextBlock Avalonia_Controls_TextBlock0 = new global::Avalonia.Controls.TextBlock();
                    global::Avalonia.Controls.TextBlock control13 = Avalonia_Controls_TextBlock0;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_TextBlock0).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls3).Add((global::Avalonia.Controls.Control)Avalonia_Controls_TextBlock0);
                    global::Avalonia.Controls.TextBlock obj3 = control13;
                    global::Avalonia.Controls.TextBlock control14 = control13;
                    ctx.PushParent(control14);
                    control13 = control14;
                    ((global::Avalonia.AvaloniaObject)control13).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnProperty, 1, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control13).SetValue<bool>(global::Avalonia.Visual.IsVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    global::Avalonia.StyledProperty<string> styledProperty2 = global::Avalonia.Controls.TextBlock.TextProperty;
                    // Follows the same pattern as the breakpoint dot. RelativeSource is produced
                    // while the extension is on the stack, and then the binding is created with
                    // TextProperty as its target. The path is resolved by reflection against the
                    // templated CommentNode at runtime.
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension reflectionBindingExtension1 = new global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension("ViewModel.ZIndex");
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension control15 = reflectionBindingExtension1;
                    ctx.PushParent(control15);
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension control16 = control15;
                    global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension Avalonia_Markup_Xaml_MarkupExtensions_RelativeSourceExtension1 = new global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension(global::Avalonia.Data.RelativeSourceMode.TemplatedParent);
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam4 = ctx;
                    ctx.ProvideTargetProperty = XamlIlHelpers.dsf();
                    global::Avalonia.Data.RelativeSource relativeSource1 = Avalonia_Markup_Xaml_MarkupExtensions_RelativeSourceExtension1.ProvideValue(contextParam4);
                    ctx.ProvideTargetProperty = null;
                    control16.RelativeSource = relativeSource1;
                    ctx.PopParent();
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> contextParam5 = ctx;
                    ctx.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                    global::Avalonia.Data.Binding iBinding3 = reflectionBindingExtension1.ProvideValue(contextParam5);
                    ctx.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)control13, (global::Avalonia.AvaloniaProperty)styledProperty2, (global::Avalonia.Data.IBinding)iBinding3, (object)null);
                    // Closes the push of the TextBlock. The four resize thumbs that follow set
                    // only plain values and a name, so none of them is pushed as a parent.
                    ctx.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)obj3).EndInit();
                    global::Avalonia.Controls.Controls controls4 = ((global::Avalonia.Controls.Panel)control0).Children;
                    // The first of four corner thumbs. Each thumb spans both columns from column
                    // 0, aligns to its corner, carries the resize class so styles can target all
                    // four, shows the matching corner cursor, and starts hidden. Showing a thumb
                    // needs a value of higher priority than Template, such as a local value.
                    global::Avalonia.Controls.Primitives.Thumb Avalonia_Controls_Primitives_Thumb0 = new global::Avalonia.Controls.Primitives.Thumb();
                    global::Avalonia.Controls.Primitives.Thumb control17 = Avalonia_Controls_Primitives_Thumb0;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Primitives_Thumb0).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls4).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Primitives_Thumb0);
                    global::Avalonia.Controls.Primitives.Thumb obj4 = control17;
                    global::Avalonia.Controls.Primitives.Thumb control18 = control17;
                    ((global::Avalonia.StyledElement)control17).Name = "PART_TopLeftResizeThumb";
                    rootObject = control17;
                    // A margin of -5 on the two outer sides pushes the thumb past the Grid's edge.
                    // With left and top at -5, the thumb's top-left corner sits 5 units left of
                    // and 5 units above the Grid's top-left corner.
                    ctx.AvaloniaNameScope.Register("PART_TopLeftResizeThumb", rootObject);
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(-5d, -5d, 0d, 0d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Left, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Top, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.StyledElement)control18).Classes.Add("resize");
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<global::Avalonia.Input.Cursor>(global::Avalonia.Input.InputElement.CursorProperty, new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.TopLeftCorner), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control18).SetValue<bool>(global::Avalonia.Visual.IsVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    ((global::System.ComponentModel.ISupportInitialize)obj4).EndInit();
                    global::Avalonia.Controls.Controls controls5 = ((global::Avalonia.Controls.Panel)control0).Children;
                    global::Avalonia.Controls.Primitives.Thumb Avalonia_Controls_Primitives_Thumb1 = new global::Avalonia.Controls.Primitives.Thumb();
                    global::Avalonia.Controls.Primitives.Thumb control19 = Avalonia_Controls_Primitives_Thumb1;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Primitives_Thumb1).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls5).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Primitives_Thumb1);
                    global::Avalonia.Controls.Primitives.Thumb obj5 = control19;
                    global::Avalonia.Controls.Primitives.Thumb control20 = control19;
                    ((global::Avalonia.StyledElement)control19).Name = "PART_TopRightResizeThumb";
                    rootObject = control19;
                    // A margin of (0, -5, -5, 0) mirrors that for the top-right corner: the thumb
                    // extends 5 units beyond the top edge and 5 beyond the right edge.
                    ctx.AvaloniaNameScope.Register("PART_TopRightResizeThumb", rootObject);
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(0d, -5d, -5d, 0d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Right, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Top, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.StyledElement)control20).Classes.Add("resize");
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<global::Avalonia.Input.Cursor>(global::Avalonia.Input.InputElement.CursorProperty, new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.TopRightCorner), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control20).SetValue<bool>(global::Avalonia.Visual.IsVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    ((global::System.ComponentModel.ISupportInitialize)obj5).EndInit();
                    global::Avalonia.Controls.Controls controls6 = ((global::Avalonia.Controls.Panel)control0).Children;
                    global::Avalonia.Controls.Primitives.Thumb Avalonia_Controls_Primitives_Thumb2 = new global::Avalonia.Controls.Primitives.Thumb();
                    global::Avalonia.Controls.Primitives.Thumb control21 = Avalonia_Controls_Primitives_Thumb2;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Primitives_Thumb2).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls6).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Primitives_Thumb2);
                    global::Avalonia.Controls.Primitives.Thumb obj6 = control21;
                    global::Avalonia.Controls.Primitives.Thumb control22 = control21;
                    ((global::Avalonia.StyledElement)control21).Name = "PART_BottomLeftResizeThumb";
                    rootObject = control21;
                    // A margin of (-5, 0, 0, -5) places this thumb 5 units beyond the left edge
                    // and 5 below the bottom edge, aligned to the bottom-left corner.
                    ctx.AvaloniaNameScope.Register("PART_BottomLeftResizeThumb", rootObject);
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(-5d, 0d, 0d, -5d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Left, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Bottom, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.StyledElement)control22).Classes.Add("resize");
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<global::Avalonia.Input.Cursor>(global::Avalonia.Input.InputElement.CursorProperty, new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.BottomLeftCorner), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control22).SetValue<bool>(global::Avalonia.Visual.IsVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    ((global::System.ComponentModel.ISupportInitialize)obj6).EndInit();
                    global::Avalonia.Controls.Controls controls7 = ((global::Avalonia.Controls.Panel)control0).Children;
                    global::Avalonia.Controls.Primitives.Thumb Avalonia_Controls_Primitives_Thumb3 = new global::Avalonia.Controls.Primitives.Thumb();
                    global::Avalonia.Controls.Primitives.Thumb control23 = Avalonia_Controls_Primitives_Thumb3;
                    ((global::System.ComponentModel.ISupportInitialize)Avalonia_Controls_Primitives_Thumb3).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)controls7).Add((global::Avalonia.Controls.Control)Avalonia_Controls_Primitives_Thumb3);
                    global::Avalonia.Controls.Primitives.Thumb obj7 = control23;
                    global::Avalonia.Controls.Primitives.Thumb control24 = control23;
                    ((global::Avalonia.StyledElement)control23).Name = "PART_BottomRightResizeThumb";
                    rootObject = control23;
                    // A margin of (0, 0, -5, -5) places the last thumb 5 units past the right edge
                    // and 5 below the bottom edge. Its cursor is the bottom-right corner cursor,
                    // matching its position.
                    ctx.AvaloniaNameScope.Register("PART_BottomRightResizeThumb", rootObject);
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<int>((global::Avalonia.StyledProperty<int>)global::Avalonia.Controls.Grid.ColumnSpanProperty, 2, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<global::Avalonia.Thickness>(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(0d, 0d, -5d, -5d), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<global::Avalonia.Layout.HorizontalAlignment>(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Right, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<global::Avalonia.Layout.VerticalAlignment>(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Bottom, global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.StyledElement)control24).Classes.Add("resize");
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<global::Avalonia.Input.Cursor>(global::Avalonia.Input.InputElement.CursorProperty, new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.BottomRightCorner), global::Avalonia.Data.BindingPriority.Template);
                    ((global::Avalonia.AvaloniaObject)control24).SetValue<bool>(global::Avalonia.Visual.IsVisibleProperty, false, global::Avalonia.Data.BindingPriority.Template);
                    ((global::System.ComponentModel.ISupportInitialize)obj7).EndInit();
                    // Pops the Grid pushed at the start. EndInit on the Grid then completes its
                    // initialization with all eight children already configured and in place.
                    ctx.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)__self).EndInit();
                    // Returns the Grid, the same object stored as ctx.IntermediateRoot, as the
                    // root of this template instance.
                    return __0;
                }
            }
        }
    }
}
