/*
 * Wires a script document view to its view model each time the view activates, and releases
 * everything it set up when that activation ends. The script's steps are shown either as a tree
 * (stepsView) or as a flowchart, chosen from application settings. Selection, hover tracking and
 * context-menu commands are bound to the view model, and dragging selected tree steps is started
 * here. The view answers view model interactions for navigation, the go-to-step dialog and
 * flowchart refreshes. Scroll offsets are kept per view model in _offsetStates: restored when a
 * known view model is assigned and saved when activation ends.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Evvivio.Common;
using BR.Logic;
using BR.Logic.Scripting.Base;
using DynamicData.Binding;
using MsBox.Avalonia;
using ReactiveUI;
using Studio.Controls;
using Studio.Extensions;
using Studio.Settings;
using Studio.ViewModels.DragDrop;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;
using UI.DragDrop;

namespace Studio.Views.ProjectScreen;

public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
{
    public ScriptDocumentView()
    {
        InitializeComponent();

        InitializeContextMenuItems();

        this.WhenActivated(d =>
        {
            // Applies the saved view variant on every activation. Later changes to the setting
            // arrive through the SettingsUpdated subscription further down.
            SwitchScriptViewVariant(ApplicationSettings.Default.ScriptViewVariant);

            // Observable.Return emits once. The Do step resets the tree's data templates to the
            // three string-step templates before the variant is pushed into
            // stepsView.ScriptViewVariant. Clearing first keeps repeated activations from stacking
            // duplicate templates.
            Observable.Return(ApplicationSettings.Default.ScriptViewVariant)
                .Do(variant =>
                {
                    stepsView.DataTemplates.Clear();
                    stepsView.DataTemplates.Add((IDataTemplate)Resources["StringCommentStepTemplate"]);
                    stepsView.DataTemplates.Add((IDataTemplate)Resources["StringExecutableStepTemplate"]);
                    stepsView.DataTemplates.Add((IDataTemplate)Resources["StringUnresolvedStepTemplate"]);
                })
                .BindTo(this, v => v.stepsView.ScriptViewVariant)
                .DisposeWith(d);

            // The tree lists the root logic's children, while the flowchart further down receives
            // the root logic step itself.
            this.OneWayBind(ViewModel, vm => vm.Script.Logic.Childs, v => v.stepsView.ItemsSource)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.Script.Logic, v => v.flowchart.RootStep)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.Script, v => v.flowchart.Script)
                .DisposeWith(d);

            // Both the tree and the flowchart are handed the same EditableSteps collection as
            // their selection.
            this.OneWayBind(ViewModel, vm => vm.EditableSteps, v => v.stepsView.SelectedItems)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.EditableSteps, v => v.flowchart.SelectedSteps)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.IsTrackingHover, v => v.stepsView.IsTrackingHover)
                .DisposeWith(d);

            #region DragAndDrop

            // Initiate default drag behavior on left pressed and mouse move
            this.stepsView.GetDraggingPressObservable(Avalonia.Interactivity.RoutingStrategies.Tunnel)
                .Where(e =>
                {
                    // Only left-button presses that land somewhere inside a TreeViewItem can start
                    // a drag; presses on empty tree space are dropped here.
                    if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && e.Source is Visual visual)
                    {
                        return visual.FindAncestorOfType<TreeViewItem>() != null;
                    }
                    return false;
                })
                .Do(e =>
                {
                    if (e.Source is not Visual visual) return;

                    TreeViewItem? treeViewItem = visual.FindAncestorOfType<TreeViewItem>();

                    // Pressing an item that isn't selected selects it first, so the drag carries
                    // the pressed item rather than only the earlier selection.
                    if (treeViewItem is { IsSelected: false })
                    {
                        stepsView.SelectedItem = treeViewItem.DataContext;
                    }
                })
                .Where(e =>
                {
                    // This filter runs after the selection step, so pressing a TextBlock with the
                    // "property" class still selects the item but never starts a drag.
                    if (e.Source is TextBlock textBlock && textBlock.Classes.Contains("property")) return false;

                    return true;
                })
                .Select(e =>
                {
                    // Non-draggable steps are left out, and the rest are sorted by GlobalIndex so
                    // the payload follows script order, not selection order. For example,
                    // selecting the step at index 7 and then the one at 3 yields [3, 7].
                    var dragObj = stepsView.SelectedItems!.Cast<AbstractStep>().Where(item => item.IsDragable).OrderBy(item => item.GlobalIndex);

                    DataObject data = new DataObject();

                    // The step list and the source view model are packed together under
                    // StepDragFormat.
                    data.Set(StepDragFormat, new StepDragData([.. dragObj!], ViewModel));

                    // DoDragDrop returns a task. Switch follows only the latest drag's task, and
                    // the empty Subscribe keeps the whole pipeline alive until deactivation.
                    return Avalonia.Input.DragDrop.DoDragDrop(e, data, DragDropEffects.Move);
                })
                .Switch()
                .Subscribe()
                .DisposeWith(d);

            // Handle drop event
            this.AddDisposableHandler(Avalonia.Input.DragDrop.DropEvent, Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble).DisposeWith(d);
            // Handle DragOver event
            this.AddDisposableHandler(Avalonia.Input.DragDrop.DragOverEvent, DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble).DisposeWith(d);

            #endregion

            // onToggleStepsEnabledsClick
            this.toggleStepsEnabledMenuItem.GetObservable(MenuItem.ClickEvent)
                .Subscribe(x =>
                {
                    ((x.Source as MenuItem)?.Parent as MenuFlyoutPresenter)?.Close();
                    // The flyout holding the menu item is closed first. The command is then run
                    // through a one-value observable instead of BindCommand.
                    Observable.Return(Unit.Default).InvokeCommand(this, v => v.ViewModel.ToggleStepsEnabled);
                })
                .DisposeWith(d);

            // onToggleBreakpointClick
            this.BindCommand(ViewModel, vm => vm.ToggleStepsBreakpoints, v => v.toggleStepsBreakpointsMenuItem)
                .DisposeWith(d);

            // The flowchart receives the same breakpoint-toggling command that the tree's context
            // menu uses.
            this.OneWayBind(ViewModel, vm => vm.ToggleStepsBreakpoints, v => v.flowchart.ToggleBreakpointCommand)
                .DisposeWith(d);

            // Reacts to double-clicking on stepsView item to toggle breakpoint status.
            this.stepsView.GetObservable(InputElement.DoubleTappedEvent, handledEventsToo: true)
                .Where(e =>
                {
                    // A double tap toggles breakpoints only when it lands on the StatusPanel
                    // border or on a control whose direct parent is the StatusGrid.
                    // handledEventsToo lets this work even when the item has already handled the
                    // tap.
                    if (e.Source is Border { Name: "StatusPanel" })
                    {
                        return true;
                    }
                    else if (e.Source is Control { Parent: Grid { Name: "StatusGrid" } })
                    {
                        return true;
                    }
                    return false;
                })
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel.ToggleStepsBreakpoints)
                .DisposeWith(d);

            // onWrapInContainerClick
            this.BindCommand(ViewModel, vm => vm.WrapSelectedInContainer, v => v.wrapInContainerMenuItem)
                .DisposeWith(d);

            // onWrapInTryCatchClick
            this.BindCommand(ViewModel, vm => vm.WrapSelectedInTryCatch, v => v.wrapInTryCatchMenuItem)
                .DisposeWith(d);

            // onMoveToNewScriptClick
            this.BindCommand(ViewModel, vm => vm.MoveSelectedToNewScript, v => v.moveToNewScriptMenuItem)
                .DisposeWith(d);

            // onCutSelectedStepsClick
            this.BindCommand(ViewModel, vm => vm.CutOrCopy, v => v.cutSelectedStepsMenuItem, Observable.Return(true))
                .DisposeWith(d);
            // onCopySelectedStepsClick
            this.BindCommand(ViewModel, vm => vm.CutOrCopy, v => v.copySelectedStepsMenuItem, Observable.Return(false))
                .DisposeWith(d);
            // onCopySelectedStepUIDClick
            this.BindCommand(ViewModel, vm => vm.CopyUID, v => v.copySelectedStepUIDMenuItem, Observable.Return(false))
                .DisposeWith(d);
            // onPasteStepClick
            this.BindCommand(ViewModel, vm => vm.PasteSteps, v => v.pasteStepsMenuItem)
                .DisposeWith(d);
            // onPasteStepClick
            this.BindCommand(ViewModel, vm => vm.PasteSteps, v => v.treeViewPasteStepsMenuItem)
                .DisposeWith(d);
            // onDeleteSelectedStepsClick
            this.BindCommand(ViewModel, vm => vm.Delete, v => v.deleteSelectedStepsMenuItem)
                .DisposeWith(d);
            // onGoToKbClick
            this.BindCommand(ViewModel, vm => vm.GoToKnowledgeBase, v => v.goToKnowledgeBaseMenuItem)
                .DisposeWith(d);

            // Handles navigation to a specific step inside view.
            this.WhenAnyObservable(v => v.ViewModel.NavigatedStep)
                .Subscribe(step =>
                {
                    // Tree view
                    if (ViewMode == ScriptViewVariant.Tree)
                    {
                        // The steps it is nested in are expanded, outermost first, so that its
                        // container is realized before the realized containers are searched.
                        void Expand(AbstractStep? parent)
                        {
                            if (parent is null) return;
                            Expand(parent.Parent);
                            if (stepsView.TreeContainerFromItem(parent) is TreeViewItem item)
                            {
                                item.IsExpanded = true;
                                stepsView.UpdateLayout();
                            }
                        }
                        Expand(step.Parent);
                        // Only containers realized after the expansion are searched. If the step's
                        // container isn't among them, nothing is selected or scrolled.
                        foreach (Control container in stepsView.GetRealizedTreeContainers())
                        {
                            if (container.DataContext == step)
                            {
                                stepsView.SelectedItem = step;
                                container.BringIntoView();
                                return;
                            }
                        }
                    }
                    // Flowchart
                    else if (ViewMode == ScriptViewVariant.Flowchart)
                    {
                        flowchart.SelectStep(step, true);
                    }
                })
                .DisposeWith(d);

            // Registers interaction with ViewModel for file drop suggestions.
            this.BindInteraction(ViewModel, vm => vm.SuggestActivity, ctx =>
            {
                // The SuggestActivity interaction is answered with Unit on the UI thread, and no
                // other action is taken.
                return Observable.Start(() =>
                {
                    ctx.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            }).DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.ConfirmGoToStep, async ctx =>
            {
                var dialog = new GoToStepIndexView()
                {
                    ViewModel = ctx.Input
                };

                // The dialog result is nullable, so closing the dialog without a result counts as
                // false.
                bool success = await dialog.ShowDialog<bool?>(this.GetWindow()) == true;

                ctx.SetOutput(success);
            }).DisposeWith(d);

            // File Creation
            this.BindFileCreationInteraction(ViewModel).DisposeWith(d);


            // RefreshViewContainers is likewise completed on the UI thread without doing further
            // work.
            this.BindInteraction(ViewModel, vm => vm.RefreshViewContainers, (context) =>
            {
                return Observable.Start(() =>
                {
                    context.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            }).DisposeWith(d);

            this.BindInteraction(ViewModel, vm => vm.UpdateFlowchartDisplayedItemsInteraction, (context) =>
            {
                return Observable.Start(() =>
                {
                    // The flowchart's displayed items are rebuilt on the UI thread before the
                    // interaction reports completion.
                    flowchart.UpdateDisplayedItems();
                    context.SetOutput(Unit.Default);
                }, RxApp.MainThreadScheduler);
            }).DisposeWith(d);

            // Propagate hover
            this.WhenAnyValue(v => v.stepsView.HoveredItem)
                .WhereNotNull()
                .Select((ScriptTreeViewItem tvi) => tvi.GetObservable(InputElement.PointerPressedEvent))
                .Switch()
                .Where(_ => base.ViewModel!.IsTrackingHover)
                .Do(e => e.Handled = true) // Only trigger context menu once
                .Select((PointerPressedEventArgs _) => stepsView.HoveredItem)
                .WhereNotNull()
                .Select((ScriptTreeViewItem tvi) => tvi.DataContext)
                .WhereNotNull()
                .OfType<ExecutableStep>()
                .Where(step => step.EnableStatus)
                .InvokeCommand(this.ViewModel!.PropagateHoveredStepCommand)
                .DisposeWith(d);

            // The first time a view model appears, a zero offset is recorded for it. Any later
            // time, its saved offset is applied to the first ScrollViewer found inside stepsView.
            // If no ScrollViewer is found yet, nothing is restored.
            this.WhenAnyValue(v => v.ViewModel)
            .WhereNotNull()
            .Subscribe(vm =>
            {
                if (_offsetStates.ContainsKey(vm) == false)
                {
                    _offsetStates.Add(this.ViewModel!, new Avalonia.Vector());
                }
                else
                {
                    var scroller = stepsView.GetVisualDescendants().OfType<ScrollViewer>().FirstOrDefault();
                    if (scroller == null) return;

                    scroller.Offset = _offsetStates[vm];
                }
            }).DisposeWith(d);

            this.BindVisualStateManager().DisposeWith(d);

            // The SettingsUpdated event is turned into an observable and moved onto the UI thread,
            // because the handler touches controls.
            Observable.FromEventPattern(
                (handler) => Studio.Settings.ApplicationSettings.Default.SettingsUpdated += handler,
                (handler) => Studio.Settings.ApplicationSettings.Default.SettingsUpdated -= handler)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // The view variant is switched only when it differs from the current ViewMode,
                    // so unrelated setting changes don't rebuild the view.
                    if (ViewMode != ApplicationSettings.Default.ScriptViewVariant)
                    {
                        SwitchScriptViewVariant(ApplicationSettings.Default.ScriptViewVariant);
                    }

                    // _stringsDisplayModeLastValue holds the last mode seen. This makes the raise,
                    // and the walk over every step below, happen only when the mode actually
                    // changes.
                    if (_stringsDisplayModeLastValue != ApplicationSettings.Default.StringsDisplayMode)
                    {
                        _stringsDisplayModeLastValue = ApplicationSettings.Default.StringsDisplayMode;
                        // Because we can't detect all of the instructors which have been instanciated in the code editors
                        // languages services, we can use this way to let them them know that this setting has changed.
                        Studio.Settings.ApplicationSettings.Default.RaiseStringsDisplayModeChanged();

                        // ScriptWalker visits every step of the script, including nested ones, so
                        // each of them re-raises its representation.
                        var walker = new ScriptWalker(ViewModel!.Script);

                        foreach (var step in walker.AllSteps)
                        {
                            // Trigger raise of Representation to update Path representation in the tree view
                            step.RaiseRepresentationChanged();
                        }
                    }

                }).DisposeWith(d);

            // Disposable for keeping track of scroll offset
            Disposable.Create(() =>
            {
                // Runs when activation ends and saves the current scroll offset for the current
                // view model. It saves only when that view model was recorded on assignment and a
                // ScrollViewer still exists.
                var scroller = stepsView.GetVisualDescendants().OfType<ScrollViewer>().FirstOrDefault();
                if (scroller == null) return;

                if (_offsetStates.ContainsKey(base.ViewModel!))
                {
                    _offsetStates[base.ViewModel!] = new Avalonia.Vector(scroller.Offset.X, scroller.Offset.Y);
                }

            }).DisposeWith(d);
        }); // !this.WhenActivated
    }
}
