namespace CompiledAvaloniaXaml {
    using System;
    public partial class ow {
        private partial class XamlClosure_39 {
            private partial class XamlClosure_40 {
                public static object Build(global::System.IServiceProvider param) {
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> xamlIlContext;
                    xamlIlContext = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(param, new object[] {
                                ow.FlowchartNamespaceInfo.Singleton}, "avares://Studio/Styles/Flowchart.axaml");
                    if ((param != null)) {
                        object rootObjectObj;
                        rootObjectObj = param.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                        if ((rootObjectObj != null)) {
                            xamlIlContext.RootObject = ((global::Avalonia.Styling.Styles)(((global::Avalonia.Markup.Xaml.IRootObjectProvider)(rootObjectObj)).RootObject));
                        }
                    }
                    xamlIlContext.IntermediateRoot = new global::Avalonia.Controls.Grid();
                    object instance = xamlIlContext.IntermediateRoot;
                    ((global::System.ComponentModel.ISupportInitialize)(instance)).BeginInit();
                    global::Avalonia.Controls.Grid XamlIlTypeBuilderInstance;
                    XamlIlTypeBuilderInstance = ((global::Avalonia.Controls.Grid)(instance));
                    xamlIlContext.PushParent(XamlIlTypeBuilderInstance);
                    object XamlIlParent = instance;
                    XamlIlTypeBuilderInstance.SetValue(global::Avalonia.Controls.Panel.BackgroundProperty, new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215U), global::Avalonia.Data.BindingPriority.TemplatedParent);
                    global::Avalonia.Controls.Controls XamlIlPopulateName;
                    XamlIlPopulateName = XamlIlTypeBuilderInstance.Children;
                    global::Avalonia.Controls.Border XamlIlPopulateName1;
                    XamlIlPopulateName1 = new global::Avalonia.Controls.Border();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPopulateName1)).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)(XamlIlPopulateName)).Add(XamlIlPopulateName1);
                    global::Avalonia.Controls.Border XamlIlPropertyNodeSetter1;
                    XamlIlPropertyNodeSetter1 = XamlIlPopulateName1;
                    global::Avalonia.Controls.Border XamlIlPropertyNodeSetter2;
                    XamlIlPropertyNodeSetter2 = XamlIlPopulateName1;
                    XamlIlPopulateName1.Name = "PART_TransparentDragOverlayBorder";
                    instance = XamlIlPopulateName1;
                    xamlIlContext.AvaloniaNameScope.Register("PART_TransparentDragOverlayBorder", instance);
                    XamlIlPropertyNodeSetter2.SetValue(global::Avalonia.Controls.Border.BackgroundProperty, new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215U), global::Avalonia.Data.BindingPriority.TemplatedParent);
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPropertyNodeSetter1)).EndInit();
                    global::Avalonia.Controls.Controls XamlIlPopulateName3;
                    XamlIlPopulateName3 = XamlIlTypeBuilderInstance.Children;
                    global::Studio.Controls.FlowchartScrollDragZoomPanel XamlIlPopulateName4;
                    XamlIlPopulateName4 = new global::Studio.Controls.FlowchartScrollDragZoomPanel();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPopulateName4)).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)(XamlIlPopulateName3)).Add(XamlIlPopulateName4);
                    global::Studio.Controls.FlowchartScrollDragZoomPanel XamlIlPropertyNodeSetter7;
                    XamlIlPropertyNodeSetter7 = XamlIlPopulateName4;
                    global::Studio.Controls.FlowchartScrollDragZoomPanel XamlIlPopulateName6;
                    XamlIlPopulateName6 = XamlIlPopulateName4;
                    xamlIlContext.PushParent(XamlIlPopulateName6);
                    global::Studio.Controls.FlowchartScrollDragZoomPanel ControlTemplateTargetType;
                    ControlTemplateTargetType = XamlIlPopulateName6;
                    XamlIlPopulateName6.Name = "PART_ScrollDragZoomPanel";
                    instance = XamlIlPopulateName6;
                    xamlIlContext.AvaloniaNameScope.Register("PART_ScrollDragZoomPanel", instance);
                    global::Avalonia.AvaloniaObjectExtensions.Bind(((global::Avalonia.AvaloniaObject)(ControlTemplateTargetType)), global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, new global::Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue(), null);
                    global::Studio.Controls.FlowchartScrollDragZoomPanel XamlIlPropertyNodeSetter26;
                    XamlIlPropertyNodeSetter26 = ControlTemplateTargetType;
                    global::Avalonia.StyledProperty<double > XamlIlPropertyNodeSetter27;
                    XamlIlPropertyNodeSetter27 = global::Studio.Controls.FlowchartScrollDragZoomPanel.ContentLeftMarginProperty;
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension XamlIlPropertyNodeSetter3;
                    XamlIlPropertyNodeSetter3 = new global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension("ViewModel.NodesCanvasLeftOffset");
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension XamlIlPropertyNodeSetter4;
                    XamlIlPropertyNodeSetter4 = XamlIlPropertyNodeSetter3;
                    xamlIlContext.PushParent(XamlIlPropertyNodeSetter4);
                    global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension XamlIlConstructorArgument1;
                    XamlIlConstructorArgument1 = new global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension(global::Avalonia.Data.RelativeSourceMode.TemplatedParent);
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> xamlIlContext1;
                    xamlIlContext1 = xamlIlContext;
                    xamlIlContext.ProvideTargetProperty = XamlIlHelpers.TemplatedParentProperty();
                    global::Avalonia.Data.RelativeSource XamlIlConstructorArgument2;
                    XamlIlConstructorArgument2 = (global::Avalonia.Data.RelativeSource)(XamlIlConstructorArgument1.ProvideValue(xamlIlContext1));
                    xamlIlContext.ProvideTargetProperty = null;
                    XamlIlPropertyNodeSetter4.RelativeSource = XamlIlConstructorArgument2;
                    xamlIlContext.PopParent();
                    XamlIlContext.Context<global::Avalonia.Styling.Styles> xamlIlContext2;
                    xamlIlContext2 = xamlIlContext;
                    xamlIlContext.ProvideTargetProperty = global::Studio.Controls.FlowchartScrollDragZoomPanel.ContentLeftMarginProperty;
                    global::Avalonia.Data.Binding XamlIlPropertyNodeSetter5;
                    XamlIlPropertyNodeSetter5 = (global::Avalonia.Data.Binding)(XamlIlPropertyNodeSetter3.ProvideValue(xamlIlContext2));
                    xamlIlContext.ProvideTargetProperty = null;
                    global::Avalonia.AvaloniaObjectExtensions.Bind(((global::Avalonia.AvaloniaObject)(XamlIlPropertyNodeSetter26)), ((global::Avalonia.AvaloniaProperty)(XamlIlPropertyNodeSetter27)), ((global::Avalonia.Data.IBinding)(XamlIlPropertyNodeSetter5)), null);
                    global::Studio.Controls.FlowchartScrollDragZoomPanel XamlIlPropertyNodeSetter6;
                    XamlIlPropertyNodeSetter6 = ControlTemplateTargetType;
                    global::Avalonia.StyledProperty<double > XamlIlPropertyNodeSetter28;
                    XamlIlPropertyNodeSetter28 = global::Studio.Controls.FlowchartScrollDragZoomPanel.ContentTopMarginProperty;
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension XamlIlPropertyNodeSetter8;
                    XamlIlPropertyNodeSetter8 = new global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension("ViewModel.NodesCanvasTopOffset");
                    XamlIlPropertyNodeSetter4 = XamlIlPropertyNodeSetter8;
                    xamlIlContext.PushParent(XamlIlPropertyNodeSetter4);
                    global::Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension XamlIlPropertyNodeSetter9;
                    XamlIlPropertyNodeSetter9 = XamlIlPropertyNodeSetter4;
                    global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension XamlIlConstructorArgument3;
                    XamlIlConstructorArgument3 = new global::Avalonia.Markup.Xaml.MarkupExtensions.RelativeSourceExtension(global::Avalonia.Data.RelativeSourceMode.TemplatedParent);
                    xamlIlContext1 = xamlIlContext;
                    xamlIlContext.ProvideTargetProperty = XamlIlHelpers.TemplatedParentProperty();
                    global::Avalonia.Data.RelativeSource XamlIlConstructorArgument4;
                    XamlIlConstructorArgument4 = (global::Avalonia.Data.RelativeSource)(XamlIlConstructorArgument3.ProvideValue(xamlIlContext1));
                    xamlIlContext.ProvideTargetProperty = null;
                    XamlIlPropertyNodeSetter9.RelativeSource = XamlIlConstructorArgument4;
                    xamlIlContext.PopParent();
                    xamlIlContext2 = xamlIlContext;
                    xamlIlContext.ProvideTargetProperty = global::Studio.Controls.FlowchartScrollDragZoomPanel.ContentTopMarginProperty;
                    global::Avalonia.Data.Binding XamlIlPropertyNodeSetter10;
                    XamlIlPropertyNodeSetter10 = (global::Avalonia.Data.Binding)(XamlIlPropertyNodeSetter8.ProvideValue(xamlIlContext2));
                    xamlIlContext.ProvideTargetProperty = null;
                    global::Avalonia.AvaloniaObjectExtensions.Bind(((global::Avalonia.AvaloniaObject)(XamlIlPropertyNodeSetter6)), ((global::Avalonia.AvaloniaProperty)(XamlIlPropertyNodeSetter28)), ((global::Avalonia.Data.IBinding)(XamlIlPropertyNodeSetter10)), null);
                    ControlTemplateTargetType.SetValue(global::Avalonia.Input.InputElement.FocusableProperty, true, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    ControlTemplateTargetType.SetValue(global::Studio.Controls.FlowchartScrollDragZoomPanel.HorizontalScrollBarVisibilityProperty, global::Avalonia.Controls.Primitives.ScrollBarVisibility.Auto, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    ControlTemplateTargetType.SetValue(global::Studio.Controls.FlowchartScrollDragZoomPanel.VerticalScrollBarVisibilityProperty, global::Avalonia.Controls.Primitives.ScrollBarVisibility.Auto, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    global::Studio.Controls.VirtualContainer XamlIlPopulateName7;
                    XamlIlPopulateName7 = new global::Studio.Controls.VirtualContainer();
                    global::Studio.Controls.VirtualContainer XamlIlPopulateName8;
                    XamlIlPopulateName8 = XamlIlPopulateName7;
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPopulateName7)).BeginInit();
                    ControlTemplateTargetType.Content = XamlIlPopulateName8;
                    xamlIlContext.PushParent(XamlIlPopulateName8);
                    XamlIlPopulateName8.Name = "PART_ItemsControl";
                    instance = XamlIlPopulateName8;
                    xamlIlContext.AvaloniaNameScope.Register("PART_ItemsControl", instance);
                    XamlIlPopulateName8.SetValue(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215U), global::Avalonia.Data.BindingPriority.TemplatedParent);
                    XamlIlPopulateName8.SetValue(global::Avalonia.Visual.ClipToBoundsProperty, false, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    global::Avalonia.AvaloniaObjectExtensions.Bind(((global::Avalonia.AvaloniaObject)(XamlIlPopulateName8)), global::Studio.Controls.VirtualContainer.IsVirtualizingProperty, new global::Avalonia.Data.TemplateBinding(global::Studio.Controls.Flowchart.IsVirtualizingProperty).ProvideValue(), null);
                    global::Avalonia.StyledProperty<global::Studio.Controls.IVisualFactory > XamlIlPropertyNodeSetter11;
                    XamlIlPropertyNodeSetter11 = global::Studio.Controls.VirtualContainer.VisualFactoryProperty;
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPopulateName9;
                    XamlIlPopulateName9 = new global::Studio.Controls.FlowchartItemTemplateSelector();
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter12;
                    XamlIlPropertyNodeSetter12 = XamlIlPopulateName9;
                    xamlIlContext.PushParent(XamlIlPropertyNodeSetter12);
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter13;
                    XamlIlPropertyNodeSetter13 = XamlIlPopulateName9;
                    XamlIlPopulateName9.SingleNodeTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate() {
                        DataType = typeof(UI.Flowchart.ViewModels.StepNodes.SingleNodeViewModel), Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                        return XamlClosure_39.XamlClosure_40.XamlClosure_41.Build(param1);
                                    }, xamlIlContext)))};
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter14;
                    XamlIlPropertyNodeSetter14 = XamlIlPropertyNodeSetter13;
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName10;
                    XamlIlPopulateName10 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName11;
                    XamlIlPopulateName11 = XamlIlPopulateName10;
                    xamlIlContext.PushParent(XamlIlPopulateName11);
                    XamlIlPopulateName11.DataType = typeof(UI.Flowchart.ViewModels.StepNodes.Containers.ContainerNodeViewModel);
                    XamlIlPopulateName11.Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                return XamlClosure_39.XamlClosure_40.XamlClosure_42.Build(param1);
                            }, xamlIlContext)));
                    xamlIlContext.PopParent();
                    XamlIlPropertyNodeSetter14.ContainerNodeTemplate = XamlIlPopulateName10;
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter15;
                    XamlIlPropertyNodeSetter15 = XamlIlPropertyNodeSetter13;
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName12;
                    XamlIlPopulateName12 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName13;
                    XamlIlPopulateName13 = XamlIlPopulateName12;
                    xamlIlContext.PushParent(XamlIlPopulateName13);
                    XamlIlPopulateName13.DataType = typeof(UI.Flowchart.ViewModels.ArrowViewModel);
                    XamlIlPopulateName13.Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                return XamlClosure_39.XamlClosure_40.XamlClosure_43.Build(param1);
                            }, xamlIlContext)));
                    xamlIlContext.PopParent();
                    XamlIlPropertyNodeSetter15.ArrowTemplate = XamlIlPopulateName12;
                    XamlIlPropertyNodeSetter12.ArrowConnectorTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate() {
                        DataType = typeof(UI.Flowchart.ViewModels.Connectors.ArrowConnectorViewModel), Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                        return XamlClosure_39.XamlClosure_40.XamlClosure_44.Build(param1);
                                    }, xamlIlContext)))};
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter18;
                    XamlIlPropertyNodeSetter18 = XamlIlPropertyNodeSetter13;
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName14;
                    XamlIlPopulateName14 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName15;
                    XamlIlPopulateName15 = XamlIlPopulateName14;
                    xamlIlContext.PushParent(XamlIlPopulateName15);
                    XamlIlPopulateName15.DataType = typeof(UI.Flowchart.ViewModels.Connectors.NodeConnectors.NodeConnectorViewModel);
                    XamlIlPopulateName15.Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                return XamlClosure_39.XamlClosure_40.XamlClosure_45.Build(param1);
                            }, xamlIlContext)));
                    xamlIlContext.PopParent();
                    XamlIlPropertyNodeSetter18.NodeConnectorTemplate = XamlIlPopulateName14;
                    XamlIlPropertyNodeSetter13.PathGraphNodeTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate() {
                        DataType = typeof(UI.Flowchart.ViewModels.PathGraphNodeViewModel), Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                        return XamlClosure_39.XamlClosure_40.XamlClosure_46.Build(param1);
                                    }, xamlIlContext)))};
                    XamlIlPropertyNodeSetter13.StartNodeTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate() {
                        DataType = typeof(UI.Flowchart.ViewModels.StepNodes.StartNodeViewModel), Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                        return XamlClosure_39.XamlClosure_40.XamlClosure_47.Build(param1);
                                    }, xamlIlContext)))};
                    global::Studio.Controls.FlowchartItemTemplateSelector XamlIlPropertyNodeSetter21;
                    XamlIlPropertyNodeSetter21 = XamlIlPropertyNodeSetter13;
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName16;
                    XamlIlPopulateName16 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                    global::Avalonia.Markup.Xaml.Templates.DataTemplate XamlIlPopulateName17;
                    XamlIlPopulateName17 = XamlIlPopulateName16;
                    xamlIlContext.PushParent(XamlIlPopulateName17);
                    XamlIlPopulateName17.DataType = typeof(UI.Flowchart.ViewModels.StepNodes.SingleNodeViewModel);
                    XamlIlPopulateName17.Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                return XamlClosure_39.XamlClosure_40.XamlClosure_48.Build(param1);
                            }, xamlIlContext)));
                    xamlIlContext.PopParent();
                    XamlIlPropertyNodeSetter21.EndNodeTemplate = XamlIlPopulateName16;
                    XamlIlPropertyNodeSetter13.CommentNodeTemplate = new global::Avalonia.Markup.Xaml.Templates.DataTemplate() {
                        DataType = typeof(UI.Flowchart.ViewModels.StepNodes.CommentNodeViewModel), Content = ((System.Func<System.IServiceProvider, object>)(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<global::Avalonia.Controls.Control>((param1) => {
                                        return XamlClosure_39.XamlClosure_40.XamlClosure_50.Build(param1);
                                    }, xamlIlContext)))};
                    xamlIlContext.PopParent();
                    XamlIlPopulateName8.SetValue(XamlIlPropertyNodeSetter11, ((global::Studio.Controls.IVisualFactory)(XamlIlPopulateName9)), global::Avalonia.Data.BindingPriority.TemplatedParent);
                    xamlIlContext.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPopulateName7)).EndInit();
                    xamlIlContext.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPropertyNodeSetter7)).EndInit();
                    global::Avalonia.Controls.Controls XamlIlPopulateName18;
                    XamlIlPopulateName18 = XamlIlTypeBuilderInstance.Children;
                    UI.Controls.EvvivioUiKitButton XamlIlPopulateName19;
                    XamlIlPopulateName19 = new UI.Controls.EvvivioUiKitButton();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPopulateName19)).BeginInit();
                    ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)(XamlIlPopulateName18)).Add(XamlIlPopulateName19);
                    UI.Controls.EvvivioUiKitButton XamlIlPropertyNodeSetter24;
                    XamlIlPropertyNodeSetter24 = XamlIlPopulateName19;
                    UI.Controls.EvvivioUiKitButton XamlIlPropertyNodeSetter25;
                    XamlIlPropertyNodeSetter25 = XamlIlPopulateName19;
                    XamlIlPopulateName19.Name = "PART_AlignLeftButton";
                    instance = XamlIlPopulateName19;
                    xamlIlContext.AvaloniaNameScope.Register("PART_AlignLeftButton", instance);
                    XamlIlPropertyNodeSetter25.SetValue(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Thickness(0, 5, 20, 0), global::Avalonia.Data.BindingPriority.TemplatedParent);
                    XamlIlPropertyNodeSetter25.SetValue(global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, global::Avalonia.Layout.HorizontalAlignment.Right, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    XamlIlPropertyNodeSetter25.SetValue(global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty, global::Avalonia.Layout.VerticalAlignment.Top, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    XamlIlPropertyNodeSetter25.Classes.Add("clickable-icon");
                    XamlIlPropertyNodeSetter25.Classes.Add("size-32");
                    XamlIlPropertyNodeSetter25.SetValue(UI.Controls.EvvivioUiKitButton.PathIconClassesProperty, "icon align-left", global::Avalonia.Data.BindingPriority.TemplatedParent);
                    XamlIlPropertyNodeSetter25.SetValue(global::Avalonia.Controls.ToolTip.TipProperty, Studio.Localization.UIElements.Flowchart_AlignLeft, global::Avalonia.Data.BindingPriority.TemplatedParent);
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlPropertyNodeSetter24)).EndInit();
                    xamlIlContext.PopParent();
                    ((global::System.ComponentModel.ISupportInitialize)(XamlIlParent)).EndInit();
                    return XamlIlTypeBuilderInstance;
                }
                private class XamlClosure_41 {
                    public static object Build(global::System.IServiceProvider param) {
                        XamlIlContext.Context<global::Avalonia.Styling.Styles> xamlIlContext;
                        xamlIlContext = new XamlIlContext.Context<global::Avalonia.Styling.Styles>(param, new object[] {
                                    ow.FlowchartNamespaceInfo.Singleton}, "avares://Studio/Styles/Flowchart.axaml");
                        if ((param != null)) {
                            object rootObjectObj;
                            rootObjectObj = param.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                            if ((rootObjectObj != null)) {
                                xamlIlContext.RootObject = ((global::Avalonia.Styling.Styles)(((global::Avalonia.Markup.Xaml.IRootObjectProvider)(rootObjectObj)).RootObject));
                            }
                        }
                        xamlIlContext.IntermediateRoot = new global::Studio.Controls.SingleNode();
                        object instance = xamlIlContext.IntermediateRoot;
                        ((global::System.ComponentModel.ISupportInitialize)(instance)).BeginInit();
                        ((global::System.ComponentModel.ISupportInitialize)(instance)).EndInit();
                        return instance;
                    }
                }
            }
        }
    }
}
