/*
 * Builds, in code, the visual tree for a templated control. The tree is a two-row grid: the header
 * row holds a strip with step markers, an index badge, a debug button, an expand toggle and a
 * description presenter, and the content row holds a dashed placeholder with text. A single Build
 * call creates every element, registers most of them by name in one shared name scope, and returns
 * the root grid. Sizes are tied together through element-name bindings on that scope. Visibility
 * and text come from bindings on the templated parent, such as ViewModel.Step.HaveBreakPoint,
 * ViewModel.GlobalIndex and EmptyContainerText. Child order in each grid sets drawing order, so
 * later children draw over earlier ones.
 */
namespace CompiledAvaloniaXaml {
    using global::System;
    using global::Avalonia;
    using global::Avalonia.Collections;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Data;
    using global::Avalonia.Input;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Media.Immutable;
    using global::UI.Controls;
    
    
    public partial class ow {
        
        private partial class XamlClosure_61 {
            
            /// <summary>
            /// Holds only the static Build method and keeps no state, so each call returns a fresh,
            /// independent tree.
            /// </summary>
            private class XamlClosure_62 {
                
                /// <summary>
                /// Returns the root grid typed as object. The provider may be null; in that case a
                /// private name scope is created so the registrations and element-name bindings
                /// below still resolve against one another.
                /// </summary>
                public static object Build(global::System.IServiceProvider provider) {
                    // Every Register call and every ElementBinding uses this one scope, so an
                    // element-name binding can only find an element registered here under exactly
                    // the same string.
                    INameScope nameScope = (provider != null ? provider.GetService(typeof(INameScope)) as INameScope : null) ?? new NameScope();

                    // Makes a binding that finds its source by name in nameScope. The scope is
                    // held through a weak reference, so the binding alone does not keep the scope
                    // alive.
                    Binding ElementBinding(string path, string elementName) => new Binding(path) {
                        ElementName = elementName,
                        NameScope = new WeakReference<INameScope>(nameScope)
                    };

                    // Makes a binding whose source is the control this tree is applied to, so
                    // paths like ViewModel.GlobalIndex are read from that control rather than from
                    // a data context.
                    Binding TemplatedParentBinding(string path) => new Binding(path) {
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    };

                    // Root of the tree. Its direct children overlap in the same rows, and later
                    // children draw on top of earlier ones.
                    Grid rootGrid = new Grid();
                    rootGrid.Name = "RootGrid";
                    nameScope.Register("RootGrid", rootGrid);
                    // Row 0 sizes to its content (Auto) and row 1 takes all remaining height (one
                    // star), so the header keeps its natural height while the content area grows.
                    RowDefinition headerRow = new RowDefinition();
                    // Every value in this method is set with Template priority, which ranks below
                    // local values. Code that later sets a local value on one of the named
                    // elements overrides what is set here.
                    headerRow.SetValue(RowDefinition.HeightProperty, new GridLength(0d, GridUnitType.Auto), BindingPriority.Template);
                    rootGrid.RowDefinitions.Add(headerRow);
                    RowDefinition contentRow = new RowDefinition();
                    contentRow.SetValue(RowDefinition.HeightProperty, new GridLength(1d, GridUnitType.Star), BindingPriority.Template);
                    rootGrid.RowDefinitions.Add(contentRow);

                    // Spans both rows but is aligned Left and Top, so it does not stretch to fill
                    // the grid. Its measured bounds are the reference size that selectBorder and
                    // contentHeaderBorder copy below.
                    Border rootBorder = new Border();
                    rootGrid.Children.Add(rootBorder);
                    rootBorder.Name = "PART_RootBorder";
                    nameScope.Register("PART_RootBorder", rootBorder);
                    rootBorder.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                    rootBorder.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
                    rootBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    rootBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                    // Background, brush and thickness follow the templated control's own
                    // properties through template bindings, so setting them on the control
                    // restyles this outline.
                    rootBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                    rootBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                    rootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                    rootBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d), BindingPriority.Template);
                    rootBorder.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);

                    // Has no Grid.Row, so it sits in row 0 only, pinned to the top by its Top
                    // alignment.
                    Border headerBorder = new Border();
                    rootGrid.Children.Add(headerBorder);
                    headerBorder.Name = "PART_HeaderBorder";
                    nameScope.Register("PART_HeaderBorder", headerBorder);
                    // The strip's height follows the rendered height of PART_ContentHeaderBorder,
                    // which is registered further down; the name here must match that Register
                    // call exactly.
                    headerBorder.Bind(Layoutable.HeightProperty, ElementBinding("Bounds.Height", "PART_ContentHeaderBorder"));
                    headerBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                    headerBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                    // Filled with the templated control's BorderBrush rather than its Background,
                    // so it reads as a solid band of the outline colour across the top.
                    headerBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                    headerBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                    headerBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                    // Only the top corners are rounded (4,4,0,0). This matches the root border's
                    // radius-4 top and leaves a square edge where the strip meets the content row.
                    headerBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 0d, 0d), BindingPriority.Template);
                    headerBorder.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);

                    // Added after the header strip, so it draws over it. No background or brush is
                    // set here, and its width and height both copy the root border's bounds, so
                    // any brush later given to it covers exactly the outline's area.
                    Border selectBorder = new Border();
                    rootGrid.Children.Add(selectBorder);
                    selectBorder.Name = "SelectBorder";
                    nameScope.Register("SelectBorder", selectBorder);
                    selectBorder.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                    selectBorder.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
                    selectBorder.Bind(Layoutable.WidthProperty, ElementBinding("Bounds.Width", "PART_RootBorder"));
                    selectBorder.Bind(Layoutable.HeightProperty, ElementBinding("Bounds.Height", "PART_RootBorder"));
                    selectBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    selectBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                    selectBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d), BindingPriority.Template);
                    selectBorder.SetValue(Layoutable.UseLayoutRoundingProperty, true, BindingPriority.Template);

                    // Has no Grid.Row, so it sits in row 0. Its width copies the root border's
                    // width and its height comes from its content; that height is what the header
                    // strip above binds to.
                    Border contentHeaderBorder = new Border();
                    rootGrid.Children.Add(contentHeaderBorder);
                    contentHeaderBorder.Name = "PART_ContentHeaderBorder";
                    nameScope.Register("PART_ContentHeaderBorder", contentHeaderBorder);
                    contentHeaderBorder.Bind(Layoutable.WidthProperty, ElementBinding("Bounds.Width", "PART_RootBorder"));
                    contentHeaderBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    contentHeaderBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top, BindingPriority.Template);
                    contentHeaderBorder.SetValue(Border.BorderBrushProperty, new ImmutableSolidColorBrush(16777215u), BindingPriority.Template);
                    // With zero thickness this border draws no outline, whatever its brush.
                    contentHeaderBorder.SetValue(Border.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d), BindingPriority.Template);

                    // Four columns: 0 (Auto) for the markers, index badge and debug button; 1
                    // (Auto) for the expand toggle; 2 (star) for the description; 3 (Auto) for the
                    // hidden z-index text.
                    Grid headerPanel = new Grid();
                    contentHeaderBorder.Child = headerPanel;
                    ColumnDefinition markerColumn = new ColumnDefinition();
                    markerColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0d, GridUnitType.Auto), BindingPriority.Template);
                    headerPanel.ColumnDefinitions.Add(markerColumn);
                    ColumnDefinition expandColumn = new ColumnDefinition();
                    expandColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0d, GridUnitType.Auto), BindingPriority.Template);
                    headerPanel.ColumnDefinitions.Add(expandColumn);
                    // No width is set, so this column keeps the default of one star and takes all
                    // width left after the three Auto columns.
                    headerPanel.ColumnDefinitions.Add(new ColumnDefinition());
                    ColumnDefinition lastColumn = new ColumnDefinition();
                    lastColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0d, GridUnitType.Auto), BindingPriority.Template);
                    headerPanel.ColumnDefinitions.Add(lastColumn);

                    // Several elements share column 0 and overlap there. The column's Auto width
                    // is the widest of them, margins included.
                    Ellipse breakpointEllipse = new Ellipse();
                    headerPanel.Children.Add(breakpointEllipse);
                    breakpointEllipse.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    breakpointEllipse.SetValue(Layoutable.WidthProperty, 10d, BindingPriority.Template);
                    breakpointEllipse.SetValue(Layoutable.HeightProperty, 10d, BindingPriority.Template);
                    // The -5 left margin is half the 10-pixel width, so the circle's centre sits
                    // exactly on the column's left edge, with half of it drawn outside.
                    breakpointEllipse.SetValue(Layoutable.MarginProperty, new Thickness(-5d, 0d, 0d, 0d), BindingPriority.Template);
                    breakpointEllipse.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    breakpointEllipse.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    breakpointEllipse.Bind(Shape.FillProperty, new DynamicResourceExtension("Stroke.Semantic.Negative"));
                    // Shown only while the templated parent's ViewModel.Step.HaveBreakPoint is
                    // true. While hidden it takes no layout space.
                    breakpointEllipse.Bind(Visual.IsVisibleProperty, TemplatedParentBinding("ViewModel.Step.HaveBreakPoint"));

                    Ellipse nestedChildsBreakpointEllipse = new Ellipse();
                    headerPanel.Children.Add(nestedChildsBreakpointEllipse);
                    nestedChildsBreakpointEllipse.Name = "NestedChildsBreakpointEllipse";
                    nameScope.Register("NestedChildsBreakpointEllipse", nestedChildsBreakpointEllipse);
                    nestedChildsBreakpointEllipse.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    nestedChildsBreakpointEllipse.SetValue(Layoutable.WidthProperty, 6d, BindingPriority.Template);
                    nestedChildsBreakpointEllipse.SetValue(Layoutable.HeightProperty, 6d, BindingPriority.Template);
                    // Uses the same centring at a smaller size: 6 wide with a -3 margin puts the
                    // centre on the left edge. It starts hidden and is registered by name so it
                    // can be looked up.
                    nestedChildsBreakpointEllipse.SetValue(Layoutable.MarginProperty, new Thickness(-3d, 0d, 0d, 0d), BindingPriority.Template);
                    nestedChildsBreakpointEllipse.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    nestedChildsBreakpointEllipse.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    nestedChildsBreakpointEllipse.Bind(Shape.FillProperty, new DynamicResourceExtension("Stroke.Semantic.Negative"));
                    nestedChildsBreakpointEllipse.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                    Rectangle nestedChildsErrorRectangle = new Rectangle();
                    headerPanel.Children.Add(nestedChildsErrorRectangle);
                    nestedChildsErrorRectangle.Name = "NestedChildsErrorRectangle";
                    nameScope.Register("NestedChildsErrorRectangle", nestedChildsErrorRectangle);
                    nestedChildsErrorRectangle.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    nestedChildsErrorRectangle.SetValue(Layoutable.WidthProperty, 4d, BindingPriority.Template);
                    // Width 4 with a -4 left margin places the whole bar just outside the column's
                    // left edge. Stretch alignment gives it the header's full height. It starts
                    // hidden.
                    nestedChildsErrorRectangle.SetValue(Layoutable.MarginProperty, new Thickness(-4d, 0d, 0d, 0d), BindingPriority.Template);
                    nestedChildsErrorRectangle.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    nestedChildsErrorRectangle.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
                    nestedChildsErrorRectangle.Bind(Shape.FillProperty, new DynamicResourceExtension("Stroke.Semantic.Negative"));
                    nestedChildsErrorRectangle.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);
                    nestedChildsErrorRectangle.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

                    Border stepIndexBorder = new Border();
                    headerPanel.Children.Add(stepIndexBorder);
                    stepIndexBorder.Name = "StepIndexBorder";
                    nameScope.Register("StepIndexBorder", stepIndexBorder);
                    stepIndexBorder.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    // Has the same 8-pixel left margin as debugButton, so both start at the same x
                    // position in column 0 and overlap.
                    stepIndexBorder.SetValue(Layoutable.MarginProperty, new Thickness(8d, 0d, 0d, 0d), BindingPriority.Template);
                    stepIndexBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    stepIndexBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    stepIndexBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("Background.Deep"));
                    stepIndexBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d), BindingPriority.Template);

                    TextBlock stepIndexTextBlock = new TextBlock();
                    stepIndexBorder.Child = stepIndexTextBlock;
                    // This margin acts as the badge's inner padding: 8 pixels each side and 2 top
                    // and bottom inside the rounded dark background.
                    stepIndexTextBlock.SetValue(Layoutable.MarginProperty, new Thickness(8d, 2d, 8d, 2d), BindingPriority.Template);
                    stepIndexTextBlock.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    stepIndexTextBlock.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    stepIndexTextBlock.Classes.Add("normal");
                    stepIndexTextBlock.Classes.Add("size-12");
                    stepIndexTextBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Text.Secondary"));
                    // Shows the templated parent's ViewModel.GlobalIndex. The "normal" and
                    // "size-12" classes leave font choices to styles matching those class names.
                    stepIndexTextBlock.Bind(TextBlock.TextProperty, TemplatedParentBinding("ViewModel.GlobalIndex"));

                    EvvivioUiKitButton debugButton = new EvvivioUiKitButton();
                    headerPanel.Children.Add(debugButton);
                    debugButton.Name = "PART_DebugButton";
                    nameScope.Register("PART_DebugButton", debugButton);
                    debugButton.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    debugButton.SetValue(Layoutable.MarginProperty, new Thickness(8d, 0d, 0d, 0d), BindingPriority.Template);
                    debugButton.Classes.Add("clickable-icon");
                    debugButton.Classes.Add("size-24");
                    debugButton.Classes.Add("debugButton");
                    // Opacity 0 hides the button visually but, unlike IsVisible false, it still
                    // takes part in layout and so still counts toward column 0's width.
                    debugButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);

                    EvvivioUiKitToggleButton expandButton = new EvvivioUiKitToggleButton();
                    headerPanel.Children.Add(expandButton);
                    expandButton.Name = "PART_ExpandButton";
                    nameScope.Register("PART_ExpandButton", expandButton);
                    // Column 1 gets 24 width plus a 4-pixel margin on each side, so this Auto
                    // column resolves to 32 pixels.
                    expandButton.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                    expandButton.SetValue(Layoutable.WidthProperty, 24d, BindingPriority.Template);
                    expandButton.SetValue(Layoutable.HeightProperty, 24d, BindingPriority.Template);
                    expandButton.SetValue(Layoutable.MarginProperty, new Thickness(4d, 4d, 4d, 4d), BindingPriority.Template);
                    expandButton.SetValue(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215u), BindingPriority.Template);
                    expandButton.Classes.Add("container-expand");
                    // Sets the pointer over the toggle to the standard arrow.
                    expandButton.SetValue(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow), BindingPriority.Template);
                    expandButton.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("Text.Secondary"));
                    // Passes the icon class names to the toggle's PathIconClasses property as one
                    // space-separated string.
                    expandButton.SetValue(EvvivioUiKitToggleButton.PathIconClassesProperty, "icon chevron-triangle-down", BindingPriority.Template);

                    ContentControl descriptionPresenter = new ContentControl();
                    headerPanel.Children.Add(descriptionPresenter);
                    descriptionPresenter.Name = "PART_DescriptionPresenter";
                    nameScope.Register("PART_DescriptionPresenter", descriptionPresenter);
                    // Fills the star column, so it gets all header width not taken by columns 0, 1
                    // and 3. No content is set here.
                    descriptionPresenter.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);

                    TextBlock zIndexTextBlock = new TextBlock();
                    headerPanel.Children.Add(zIndexTextBlock);
                    zIndexTextBlock.SetValue(Grid.ColumnProperty, 3, BindingPriority.Template);
                    // Hidden, so the Auto column 3 collapses to zero width, while its text still
                    // tracks ViewModel.ZIndex.
                    zIndexTextBlock.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                    zIndexTextBlock.Bind(TextBlock.TextProperty, TemplatedParentBinding("ViewModel.ZIndex"));

                    // Placeholder outline in row 1, the star row, so it fills the content area
                    // inside a 4-pixel margin. It starts hidden.
                    Rectangle contentEmptyBorder = new Rectangle();
                    rootGrid.Children.Add(contentEmptyBorder);
                    contentEmptyBorder.Name = "ContentEmptyBorder";
                    nameScope.Register("ContentEmptyBorder", contentEmptyBorder);
                    contentEmptyBorder.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                    contentEmptyBorder.SetValue(Layoutable.MarginProperty, new Thickness(4d, 4d, 4d, 4d), BindingPriority.Template);
                    contentEmptyBorder.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                    contentEmptyBorder.SetValue(Rectangle.RadiusXProperty, 8d, BindingPriority.Template);
                    contentEmptyBorder.SetValue(Rectangle.RadiusYProperty, 8d, BindingPriority.Template);
                    contentEmptyBorder.Bind(Shape.StrokeProperty, new DynamicResourceExtension("FG.Gray.Light"));
                    // Dash pattern 10,10 with StrokeThickness 1 gives equal 10-unit dashes and
                    // gaps around the rounded rectangle.
                    contentEmptyBorder.SetValue(Shape.StrokeDashArrayProperty, new AvaloniaList<double>() {
                                10d,
                                10d}, BindingPriority.Template);
                    contentEmptyBorder.SetValue(Shape.StrokeThicknessProperty, 1d, BindingPriority.Template);

                    // Centred text added after the placeholder so it draws on top of it. Both
                    // start hidden and are separate elements, so each needs its own visibility
                    // change.
                    TextBlock contentEmptyTextBlock = new TextBlock();
                    rootGrid.Children.Add(contentEmptyTextBlock);
                    contentEmptyTextBlock.Name = "ContentEmptyTextBlock";
                    nameScope.Register("ContentEmptyTextBlock", contentEmptyTextBlock);
                    contentEmptyTextBlock.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                    contentEmptyTextBlock.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                    contentEmptyTextBlock.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    contentEmptyTextBlock.Classes.Add("normal");
                    contentEmptyTextBlock.Classes.Add("size-14");
                    contentEmptyTextBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("Text.Tertiary"));
                    contentEmptyTextBlock.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                    // Text comes from the templated parent's EmptyContainerText property, not from
                    // the view model.
                    contentEmptyTextBlock.Bind(TextBlock.TextProperty, TemplatedParentBinding("EmptyContainerText"));

                    // Only the grid is returned. Names stay in nameScope, which is the provider's
                    // scope when one was supplied and otherwise reachable only through the
                    // element-name bindings.
                    return rootGrid;
                }
            }
        }
    }
}
