/*
 * Builds the visual tree for a templated flowchart step: a one-row grid with an Auto, a star and
 * an Auto column. The first two columns are covered by a rounded background, and the first column
 * stacks a breakpoint dot, a step-index badge and a debug button in one cell. Bindings reach the
 * templated parent's ViewModel, and theme brushes come from resource lookups. Named parts are
 * registered in the name scope so the owning control can look them up. Every child is added
 * between the grid's BeginInit and EndInit, and AddResizeThumb puts four hidden corner thumbs on
 * top.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using UI.Controls;

namespace CompiledAvaloniaXaml
{
    public partial class Flowchart
    {
        private partial class XamlClosure_51
        {
            private class XamlClosure_52
            {
                /// <summary>
                /// Creates and returns a new grid tree on each call, so each templated control gets
                /// its own elements; the serviceProvider may be null.
                /// </summary>
                public static object Build(IServiceProvider serviceProvider)
                {
                    // With no provider, or one without an INameScope, a fresh scope is used, so
                    // the registered names can only be found through that new scope.
                    var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope ?? new NameScope();

                    var rootGrid = new Grid();
                    ((ISupportInitialize)rootGrid).BeginInit();
                    rootGrid.Name = "RootGrid";
                    nameScope.Register("RootGrid", rootGrid);

                    // The first and last columns size to their content at Template priority, and
                    // the middle column takes the remaining width as a default star column.
                    var firstColumn = new ColumnDefinition();
                    firstColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto, BindingPriority.Template);
                    rootGrid.ColumnDefinitions.Add(firstColumn);
                    rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    var lastColumn = new ColumnDefinition();
                    lastColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto, BindingPriority.Template);
                    rootGrid.ColumnDefinitions.Add(lastColumn);
                    rootGrid.RowDefinitions.Add(new RowDefinition());

                    var backgroundBorder = new Border();
                    ((ISupportInitialize)backgroundBorder).BeginInit();
                    rootGrid.Children.Add(backgroundBorder);
                    // Column 0 with span 2 makes the rounded background cover the Auto column and
                    // the star column, but not the last Auto column.
                    backgroundBorder.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    backgroundBorder.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
                    // TemplateBinding forwards the templated control's Background, BorderBrush and
                    // BorderThickness, so setting them on the control restyles this border.
                    backgroundBorder.Bind(Border.BackgroundProperty, (IBinding)new TemplateBinding(TemplatedControl.BackgroundProperty));
                    backgroundBorder.Bind(Border.BorderBrushProperty, (IBinding)new TemplateBinding(TemplatedControl.BorderBrushProperty));
                    backgroundBorder.Bind(Border.BorderThicknessProperty, (IBinding)new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                    backgroundBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4), BindingPriority.Template);
                    ((ISupportInitialize)backgroundBorder).EndInit();

                    // The marker and the later index badge and debug button all sit in the same
                    // column 0 cell, and children added later are drawn on top.
                    var breakPointMarker = new Ellipse();
                    ((ISupportInitialize)breakPointMarker).BeginInit();
                    rootGrid.Children.Add(breakPointMarker);
                    breakPointMarker.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    breakPointMarker.SetValue(Layoutable.WidthProperty, 10d, BindingPriority.Template);
                    breakPointMarker.SetValue(Layoutable.HeightProperty, 10d, BindingPriority.Template);
                    // With width 10 and a left margin of -5, the dot is shifted left by half its
                    // width, so its centre lies on the left edge of the grid.
                    breakPointMarker.SetValue(Layoutable.MarginProperty, new Thickness(-5, 0, 0, 0), BindingPriority.Template);
                    breakPointMarker.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    breakPointMarker.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    // The fill follows the named resource as an observable, so it updates when
                    // that resource changes rather than being read once.
                    breakPointMarker.Bind(Shape.FillProperty, breakPointMarker.GetResourceObservable("Stroke.Semantic.Negative"), BindingPriority.Template);
                    // The dot is shown only while the bound HaveBreakPoint path on the templated
                    // parent's ViewModel is true.
                    breakPointMarker.Bind(Visual.IsVisibleProperty, new Binding("ViewModel.Step.HaveBreakPoint")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    });
                    ((ISupportInitialize)breakPointMarker).EndInit();

                    var stepIndexBorder = new Border();
                    ((ISupportInitialize)stepIndexBorder).BeginInit();
                    rootGrid.Children.Add(stepIndexBorder);
                    stepIndexBorder.Name = "StepIndexBorder";
                    nameScope.Register("StepIndexBorder", stepIndexBorder);
                    stepIndexBorder.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    // The 11-unit left and right margins, plus the text's 8-unit padding, widen
                    // the Auto first column beyond the bare index text.
                    stepIndexBorder.SetValue(Layoutable.MarginProperty, new Thickness(11, 0, 11, 0), BindingPriority.Template);
                    stepIndexBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                    stepIndexBorder.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    stepIndexBorder.Bind(Border.BackgroundProperty, stepIndexBorder.GetResourceObservable("Background.Deep"), BindingPriority.Template);
                    stepIndexBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4, 4, 4, 4), BindingPriority.Template);

                    var stepIndexText = new TextBlock();
                    ((ISupportInitialize)stepIndexText).BeginInit();
                    // The text is the border's single Child, so it is not a direct grid child and
                    // has no Grid attached properties.
                    stepIndexBorder.Child = stepIndexText;
                    stepIndexText.SetValue(Layoutable.MarginProperty, new Thickness(8, 2, 8, 2), BindingPriority.Template);
                    stepIndexText.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
                    stepIndexText.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                    stepIndexText.Classes.Add("normal");
                    stepIndexText.Classes.Add("size-12");
                    stepIndexText.Bind(TextBlock.ForegroundProperty, stepIndexText.GetResourceObservable("Text.Secondary"), BindingPriority.Template);
                    // The displayed number comes from the ViewModel's GlobalIndex through the
                    // templated parent, not from the step's position in this grid.
                    stepIndexText.Bind(TextBlock.TextProperty, new Binding("ViewModel.GlobalIndex")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    });
                    ((ISupportInitialize)stepIndexText).EndInit();
                    ((ISupportInitialize)stepIndexBorder).EndInit();

                    // The button's Name and registration use the PART_ prefix, like the other
                    // looked-up parts, so the owning control can find it by that name.
                    var debugButton = new EvvivioUiKitButton();
                    ((ISupportInitialize)debugButton).BeginInit();
                    rootGrid.Children.Add(debugButton);
                    debugButton.Name = "PART_DebugButton";
                    nameScope.Register("PART_DebugButton", debugButton);
                    debugButton.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
                    debugButton.Classes.Add("clickable-icon");
                    debugButton.Classes.Add("size-24");
                    debugButton.Classes.Add("debugButton");
                    // The button starts at opacity 0, so it stays invisible over the index badge
                    // until something changes its opacity or style.
                    debugButton.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);
                    debugButton.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);
                    ((ISupportInitialize)debugButton).EndInit();

                    var descriptionPresenter = new ContentControl();
                    ((ISupportInitialize)descriptionPresenter).BeginInit();
                    rootGrid.Children.Add(descriptionPresenter);
                    descriptionPresenter.Name = "PART_DescriptionPresenter";
                    nameScope.Register("PART_DescriptionPresenter", descriptionPresenter);
                    // The description presenter alone takes the star column, so its content gets
                    // all the width left after the two Auto columns.
                    descriptionPresenter.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                    descriptionPresenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                    ((ISupportInitialize)descriptionPresenter).EndInit();

                    var zIndexText = new TextBlock();
                    ((ISupportInitialize)zIndexText).BeginInit();
                    rootGrid.Children.Add(zIndexText);
                    zIndexText.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);
                    // IsVisible is false at Template priority, so unless it is changed, the last
                    // Auto column gets no width from this ZIndex text.
                    zIndexText.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                    zIndexText.Bind(TextBlock.TextProperty, new Binding("ViewModel.ZIndex")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    });
                    ((ISupportInitialize)zIndexText).EndInit();

                    // Each negative margin pushes a corner thumb 5 units outward past its corner,
                    // for example (-5, -5, 0, 0) moves the top-left thumb up and left.
                    AddResizeThumb(rootGrid, nameScope, "PART_TopLeftResizeThumb", new Thickness(-5, -5, 0, 0),
                        HorizontalAlignment.Left, VerticalAlignment.Top, StandardCursorType.TopLeftCorner);
                    AddResizeThumb(rootGrid, nameScope, "PART_TopRightResizeThumb", new Thickness(0, -5, -5, 0),
                        HorizontalAlignment.Right, VerticalAlignment.Top, StandardCursorType.TopRightCorner);
                    AddResizeThumb(rootGrid, nameScope, "PART_BottomLeftResizeThumb", new Thickness(-5, 0, 0, -5),
                        HorizontalAlignment.Left, VerticalAlignment.Bottom, StandardCursorType.BottomLeftCorner);
                    AddResizeThumb(rootGrid, nameScope, "PART_BottomRightResizeThumb", new Thickness(0, 0, -5, -5),
                        HorizontalAlignment.Right, VerticalAlignment.Bottom, StandardCursorType.BottomRightCorner);

                    ((ISupportInitialize)rootGrid).EndInit();
                    // The same grid is returned as the template root, and its named parts are
                    // reachable through nameScope.
                    return rootGrid;
                }

                /// <summary>
                /// Adds one hidden resize thumb to the grid and registers it under the given name,
                /// so each call must pass a distinct part name.
                /// </summary>
                private static void AddResizeThumb(Grid rootGrid, INameScope nameScope, string name, Thickness margin,
                    HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, StandardCursorType cursorType)
                {
                    var thumb = new Thumb();
                    ((ISupportInitialize)thumb).BeginInit();
                    rootGrid.Children.Add(thumb);
                    thumb.Name = name;
                    nameScope.Register(name, thumb);
                    // A span of 3 makes the alignment apply to the whole grid rather than a single
                    // column, so Left/Right and Top/Bottom reach the true outer corners.
                    thumb.SetValue(Grid.ColumnSpanProperty, 3, BindingPriority.Template);
                    thumb.SetValue(Layoutable.MarginProperty, margin, BindingPriority.Template);
                    thumb.SetValue(Layoutable.HorizontalAlignmentProperty, horizontalAlignment, BindingPriority.Template);
                    thumb.SetValue(Layoutable.VerticalAlignmentProperty, verticalAlignment, BindingPriority.Template);
                    thumb.Classes.Add("resize");
                    // The cursor is set per thumb from cursorType, so each corner shows the
                    // matching diagonal resize cursor.
                    thumb.SetValue(InputElement.CursorProperty, new Cursor(cursorType), BindingPriority.Template);
                    // Thumbs start hidden at Template priority, so they stay off until the control
                    // shows them.
                    thumb.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                    ((ISupportInitialize)thumb).EndInit();
                }
            }
        }
    }
}
