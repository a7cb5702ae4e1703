/*
 * Handles drag-and-drop onto the script document view in both list and flowchart modes, and also
 * opens the option/variable context menu and switches between the two views. DragOver and Drop
 * both read step or activity drag data stored under StepDragFormat, or a list of files, and turn
 * it into drop data through GetDropData. GetDropData first asks the flowchart for a drop place
 * when ViewMode is Flowchart, and otherwise falls back to the TreeViewItem under the pointer. The
 * view model judges eligibility and performs the drop, and afterwards the first editable step is
 * moved to the point where it was dropped on the flowchart. ViewMode is set by
 * SwitchScriptViewVariant, which also toggles the list and flowchart controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BR;
using BR.Logic;
using ReactiveUI;
using Studio.Controls;
using Studio.DragDrop;
using Studio.ViewModels.DragDrop;
using Studio.Helpers;
using Studio.Settings;
using Studio.ViewModels.ProjectScreen;
using UI.DragDrop;

namespace Studio.Views.ProjectScreen
{
    public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
    {
        /// <summary>
        /// Static, so it is resolved once from the Splat locator when the type is initialized and
        /// is shared by every instance of this view.
        /// </summary>
        private static readonly IStudioPlatformOptions _platformOptions = Evvivio.Common.Extensions.RequiredServiceResolverExtensions.GetRequiredService<IStudioPlatformOptions>(Splat.Locator.Current);
        /// <summary>
        /// Static and keyed by view model reference, so entries outlive the view instances and
        /// remain until DeleteState removes them.
        /// </summary>
        private static readonly Dictionary<ScriptDocumentViewModel, Avalonia.Vector> _offsetStates = new();

        public ScriptViewVariant ViewMode { get; private set; }

        /// <summary>
        /// Calling this for a view model that has no entry does nothing.
        /// </summary>
        public static void DeleteState(ScriptDocumentViewModel viewModel)
        {
            if (_offsetStates.ContainsKey(viewModel))
            {
                _offsetStates.Remove(viewModel);
            }
        }

        /// <summary>
        /// The handler takes PointerReleasedEventArgs. It assumes the sender is a TextBlock whose
        /// DataContext is a StepPropertyValue, and a failed cast throws InvalidCastException.
        /// </summary>
        internal async void HandleExpressionTextBlockPointerPressedAsync(object sender, PointerReleasedEventArgs e)
        {
            var contextMenu = (ContextMenu)Resources["OptionVariableContextMenu"];
            var logicalResource = (StepPropertyValue)((TextBlock)sender).DataContext;

            var menuItems = contextMenu.Items.OfType<MenuItem>();
            foreach (var item in menuItems)
            {
                // Items whose parameter is "Option" are shown only for option values, and items
                // whose parameter is "Variable" only for non-options. Items with any other
                // parameter are hidden.
                item.IsVisible = (logicalResource.IsOption && item.CommandParameter.Equals("Option")) ||
                                 (!logicalResource.IsOption && item.CommandParameter.Equals("Variable"));
            }

            contextMenu.Open((Control)sender);
        }

        private void DragOver(object sender, DragEventArgs e)
        {
            // In flowchart mode this returns without assigning DragEffects, so the effects already
            // on the event are left as they are.
            if (ViewMode == ScriptViewVariant.Flowchart)
            {
                return;
            }

            if (ViewModel is null)
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }

            // Activity drags are offered as Copy without asking the view model about eligibility.
            if (e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is ActivityInfoDragData)
            {
                e.DragEffects = DragDropEffects.Copy;
            }
            else if (e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is StepDragData stepsDragData)
            {
                var dropData = GetDropData(stepsDragData, e);
                // The view model's verdict only decides between None and allowed. For example, an
                // allowed drag that has a Source shows Move, whether the verdict was Move or Copy,
                // and one without a Source shows Copy.
                var dropEffect = ViewModel.CheckDropDataEligibility(dropData) switch
                {
                    DropMode.None => DragDropEffects.None,
                    DropMode.Move => stepsDragData.Source is not null ? DragDropEffects.Move : DragDropEffects.Copy,
                    DropMode.Copy => stepsDragData.Source is not null ? DragDropEffects.Move : DragDropEffects.Copy,
                    var unknownMode => throw new InvalidOperationException($"Unknown DragOverResult value: {unknownMode}")
                };
                e.DragEffects = dropEffect;
            }
            else if (e.Data.Contains(DataFormats.Files))
            {
                var files = e.Data.GetFiles();
                if (files is not null)
                {
                    // Files that have no local path are filtered out, so an all-remote drag still
                    // produces a FileDropData, only with no paths in it.
                    var filesDropData = new FileDropData(files.Select(file => file.TryGetLocalPath()).Where(path => path is not null));
                    // Any eligible file drop is shown as Link.
                    var dropEffect = ViewModel.CheckDropDataEligibility(filesDropData) switch
                    {
                        DropMode.None => DragDropEffects.None,
                        DropMode.Move => DragDropEffects.Link,
                        DropMode.Copy => DragDropEffects.Link,
                        var unknownMode => throw new InvalidOperationException($"Unknown DragOverResult value: {unknownMode}")
                    };
                    e.DragEffects = dropEffect;
                }
            }
        }

        private async void Drop(object sender, DragEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            if (e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is ActivityInfoDragData activityInfoDragData)
            {
                var dropData = GetDropData(activityInfoDragData, e);
                // The point is null outside flowchart mode or when the flowchart finds no drop
                // place, and in that case PlaceDroppedStepOnFlowchart does nothing.
                var position = GetFlowchartDropInfo(e)?.Point;
                ViewModel.HandleDrop(dropData);
                PlaceDroppedStepOnFlowchart(position);
            }
            else if (ViewModel is not null && e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is StepDragData stepsDragData)
            {
                var dropData = GetDropData(stepsDragData, e);
                // For step drags, the flowchart point is also stored on the drag data object
                // before HandleDrop runs.
                stepsDragData.DropPositionOnFlowchart = GetFlowchartDropInfo(e)?.Point;
                ViewModel.HandleDrop(dropData);
                PlaceDroppedStepOnFlowchart(stepsDragData.DropPositionOnFlowchart);
            }
            else if (ViewModel is not null && e.Data.Contains(DataFormats.Files))
            {
                var files = e.Data.GetFiles();
                if (files is not null)
                {
                    var filesDropData = new FileDropData(files.Select(file => file.TryGetLocalPath()).Where(path => path is not null));
                    // File drops are the only awaited path, and they do not reposition anything on
                    // the flowchart.
                    await ViewModel.HandleDropAsync(filesDropData);
                }
            }
        }

        private StepDropData GetDropData(StepDragData dragData, DragEventArgs e)
        {
            // A flowchart place takes priority, and it is always marked as directly over its
            // target.
            if (GetFlowchartDropInfo(e) is { } place)
            {
                return new StepDropData(dragData.Steps, place.Target, place.Position, true);
            }

            // In list mode the target is the nearest TreeViewItem ancestor of the element under
            // the pointer. If its DataContext is not an AbstractStep, the drop data carries only
            // the steps and no target.
            var dropInfo = DragDropHelper.GetDropInfo(this, e, element => element.FindAncestorOfType<TreeViewItem>());
            return dropInfo.DropTarget is not StyledElement { DataContext: AbstractStep dropTargetAbstractStep }
                ? new StepDropData(dragData.Steps)
                : new StepDropData(dragData.Steps, dropTargetAbstractStep, dropInfo.Position, dropInfo.IsDirectlyOver);
        }

        private ActivityInfoDropData GetDropData(ActivityInfoDragData dragData, DragEventArgs e)
        {
            if (GetFlowchartDropInfo(e) is { } place)
            {
                return new ActivityInfoDropData(dragData.ActivityInfo, place.Target, place.Position, true);
            }


            // Same fallback as the step overload, but the drop data carries the activity info
            // instead of the dragged steps.
            var dropInfo = DragDropHelper.GetDropInfo(this, e, element => element.FindAncestorOfType<TreeViewItem>());
            return dropInfo.DropTarget is not StyledElement { DataContext: AbstractStep dropTargetAbstractStep }
                ? new ActivityInfoDropData(dragData.ActivityInfo)
                : new ActivityInfoDropData(dragData.ActivityInfo, dropTargetAbstractStep, dropInfo.Position, dropInfo.IsDirectlyOver);
        }

        /// <summary>
        /// On the flowchart, a drop goes before the box below the pointer in the frame under it, or
        /// inside that frame after its last step.
        /// </summary>
        private (AbstractStep Target, DropPosition Position, System.Numerics.Vector2 Point)? GetFlowchartDropInfo(DragEventArgs e)
            => ViewMode != ScriptViewVariant.Flowchart || flowchart.GetDropPlace(e) is not { } place ? null
                : place.Before is { } before ? (before, DropPosition.Up, place.Position) : (place.Container, DropPosition.Inside, place.Position);

        /// <summary>
        /// The first step a drop on the flowchart made (the drop selects what it made) stands where
        /// it was dropped; the flowchart puts the others under it.
        /// </summary>
        private void PlaceDroppedStepOnFlowchart(System.Numerics.Vector2? position)
        {
            // Nothing happens when no point was captured or when there are no editable steps.
            if (position is { } point && ViewModel?.EditableSteps.FirstOrDefault() is { } step)
            {
                step.SetFlowchartStepPosition(point, false);
            }
        }

        /// <summary>
        /// Uses reflection to bind each named MenuItem in StepContextFlyout to the private instance
        /// field with the same name. Unnamed items, and names with no matching field, are skipped.
        /// </summary>
        private void InitializeContextMenuItems()
        {
            var stepContextMenu = (MenuFlyout)this.FindResource("StepContextFlyout")!;

            var type = typeof(ScriptDocumentView);
            foreach (var item in stepContextMenu.Items)
            {
                if (item is MenuItem menuItem && menuItem.Name is { } menuItemName)
                {
                    // Find matching field in the current view's class by name
                    var field = type.GetField(menuItemName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    // A matching field whose type cannot hold a MenuItem makes SetValue throw
                    // ArgumentException.
                    field?.SetValue(this, menuItem);
                }
            }
        }

        private void SwitchScriptViewVariant(ScriptViewVariant newScriptViewVariant)
        {
            ViewMode = newScriptViewVariant;
            // Any variant other than List shows the flowchart and hides the step list.
            if (ViewMode == ScriptViewVariant.List)
            {
                this.stepsView!.IsVisible = true;
                this.flowchart!.IsVisible = false;
            }
            else
            {
                this.stepsView!.IsVisible = false;
                this.flowchart!.IsVisible = true;
            }
        }
    }
}
