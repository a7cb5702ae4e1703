/*
 * Builds this view's control tree in code: a name scope, deferred resources, a style that gives
 * tree items the step context flyout, and a step tree and a flowchart sharing one grid.
 * InitializeLayout registers each named control as it is created, then attaches and completes the
 * scope at the end. Both controls bind the current executing step id from the ancestor
 * ProjectScreenView's view model. The drop handler sends dragged activity info, dragged steps or
 * files to the view model, and the pointer handler opens a code editor for a clicked step property
 * value.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using BR.Engine;
using BR.Logic;
using ReactiveUI;
using Studio.Controls;
using Studio.Data.Converters;
using Studio.DragDrop;
using Studio.Extensions;
using Studio.Localization;
using Studio.ViewModels.DragDrop;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using Studio.Views.ProjectScreen.Panels;
using UI.DragDrop;

namespace Studio.Views.ProjectScreen
{
    public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
    {
        private void InitializeLayout()
        {
            // Controls are registered in this scope as they are created, and the scope is attached
            // to the view only once every child exists.
            var nameScope = new NameScope();

            Name = "scriptDocumentViewUserControl";
            // The control is stored in its field as well as registered by name, so code can reach
            // it directly.
            scriptDocumentViewUserControl = this;
            nameScope.Register("scriptDocumentViewUserControl", this);

            var resources = (ResourceDictionary)Resources;
            // AddDeferred builds each resource on its first lookup rather than here.
            resources.AddDeferred("SvgToVectorConverter", _ => new SvgToVectorConverter());
            resources.AddDeferred("StringsDisplayModeConverter", _ => new StringsDisplayToVisibilityConverter());
            resources.AddDeferred("ImageKindStepTemplateSelector", BuildImageKindStepTemplateSelector);
            resources.AddDeferred("StepContextFlyout", BuildStepContextFlyout);
            resources.AddDeferred("StringCommentStepTemplate", BuildStringCommentStepTemplate);
            resources.AddDeferred("StringUnresolvedStepTemplate", BuildStringUnresolvedStepTemplate);
            resources.AddDeferred("StringExecutableStepTemplate", BuildStringExecutableStepTemplate);

            // FindResource needs StepContextFlyout to be registered already, which is why the
            // resources are added before this style.
            Styles.Add(new Style(x => Selectors.Or(x.OfType<TreeViewItem>(), x.OfType<TreeViewItem>().Class(":branch")))
            {
                Setters =
                {
                    new Setter(ContextFlyoutProperty, this.FindResource("StepContextFlyout")),
                },
            });

            stepsView = new ScriptTreeView
            {
                Name = "stepsView",
            };
            nameScope.Register("stepsView", stepsView);
            // The binding climbs to the ProjectScreenView ancestor, so it resolves only while this
            // view sits under that screen. The flowchart binds the same path.
            stepsView.Bind(ScriptTreeView.CurrentExecutingStepIdProperty, new Binding("ViewModel.ExecutionManager.CurrentStepId")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ProjectScreenView) },
            });
            stepsView.AutoScrollToSelectedItem = false;
            Avalonia.Input.DragDrop.SetAllowDrop(stepsView, true);
            stepsView.SelectionMode = SelectionMode.Multiple;

            treeViewPasteStepsMenuItem = new MenuItem
            {
                Name = "treeViewPasteStepsMenuItem",
            };
            nameScope.Register("treeViewPasteStepsMenuItem", treeViewPasteStepsMenuItem);
            treeViewPasteStepsMenuItem.Header = UIElements.Command_Paste;
            // HotKey makes Ctrl+V trigger the item, while InputGesture only shows the shortcut
            // text in the menu.
            treeViewPasteStepsMenuItem.HotKey = KeyGesture.Parse("Ctrl+V");
            treeViewPasteStepsMenuItem.InputGesture = KeyGesture.Parse("Ctrl+V");
            // The tree's own flyout offers only paste. Individual items get the step flyout
            // through the style above.
            stepsView.ContextFlyout = new MenuFlyout
            {
                Items = { treeViewPasteStepsMenuItem },
            };

            flowchart = new Flowchart
            {
                Name = "flowchart",
            };
            nameScope.Register("flowchart", flowchart);
            flowchart.Bind(Flowchart.CurrentExecutingStepIdProperty, new Binding("ViewModel.ExecutionManager.CurrentStepId")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ProjectScreenView) },
            });
            Avalonia.Input.DragDrop.SetAllowDrop(flowchart, true);
            flowchart.IsVirtualizing = true;
            flowchart.Bind(Flowchart.StartByStepCommandProperty, new Binding("ViewModel.StartByStep")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ProjectScreenView) },
            });
            // Each template calls its builder to create a new header control for every node it
            // renders.
            flowchart.SingleNodeHeaderTemplate = new DataTemplate
            {
                Content = new Func<IServiceProvider?, object?>(BuildSingleNodeHeader),
            };
            flowchart.ContainerNodeHeaderTemplate = new DataTemplate
            {
                Content = new Func<IServiceProvider?, object?>(BuildContainerNodeHeader),
            };
            flowchart.UnresolvedStepHeaderTemplate = new DataTemplate
            {
                Content = new Func<IServiceProvider?, object?>(BuildUnresolvedStepHeader),
            };

            // Both controls go into the same grid cell, so they overlap.
            Content = new Grid
            {
                Children = { stepsView, flowchart },
            };

            // Completing the scope ends registration, so every name has to be registered before
            // this point.
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private async void OnDragDrop(object? sender, DragEventArgs e)
        {
            // Drops that arrive before a view model is set are ignored.
            if (ViewModel is null)
            {
                return;
            }

            // Both step branches read the same format and are told apart by payload type. Activity
            // info goes to AddAsync, and step data goes to the DropStepData command.
            if (e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is ActivityInfoDragData data)
            {
                var dropData = GetDropData(data, e);
                await ViewModel.AddAsync(dropData);
            }
            else if (e.Data.Contains(StepDragFormat) && e.Data.Get(StepDragFormat) is StepDragData stepData)
            {
                var stepDropData = GetDropData(stepData, e);
                await ViewModel.DropStepData.Execute(stepDropData);
            }
            else if (e.Data.Contains(DataFormats.Files) && e.Data.GetFiles() is { } files)
            {
                // Files without a local path are filtered out. If none remain, an empty
                // FileDropData is still sent.
                var fileDropData = new FileDropData(files.Select(file => file.TryGetLocalPath()).Where(path => path != null)!);
                await ViewModel.DropFileData.Execute(fileDropData);
            }
        }

        private async void NormalTextBlock_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            var senderTextBlock = (TextBlock?)sender;
            // Both the value in DataContext and the step in Tag must be present. Otherwise the
            // event stays unhandled.
            if (senderTextBlock?.DataContext is StepPropertyValue stepPropertyValue && senderTextBlock?.Tag is AbstractStep stepModel &&
                 ViewModel is not null)
            {
                e.Handled = true;

                // The step context is awaited before the editor view model is built, because the
                // constructor takes the context itself.
                var stepPropertyValueEditorViewModel = new StepPropertyValueEditorViewModel(stepPropertyValue, stepModel, ViewModel, await ViewModel.ContextManager.GetStepContextAsync(stepModel, false), false, _platformOptions);
                // The editor window is opened through the main-thread scheduler, and this handler
                // awaits until that action has run.
                await Observable.Start(() =>
                {
                    StepPropertyViewExtensions.ShowCodeEditorWindowHandler(this.GetWindow(), stepPropertyValueEditorViewModel);
                }, RxApp.MainThreadScheduler);
            }
        }
    }
}
