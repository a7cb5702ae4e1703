/*
 * Wires the project screen's docking layout to its view model each time the view activates, and
 * tears it all down when the view deactivates. Script documents from the view model become dock
 * documents in the documents dock and are two-way linked to the active document. Closing a dock
 * document asks the view model first and closes only on approval. Panel view models reach their
 * tool dockables through Tag, and buttons, the profiler toggle and window-level shortcuts invoke
 * view model commands. File pickers and other dialogs are supplied to the view model through
 * interaction handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Dock.Model.Core;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Studio.Controls;
using Studio.Extensions;
using Studio.Helpers;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    public ProjectScreenView()
    {
        // Loads the XAML, so the named controls used in the activation block exist before
        // activation runs.
        this.InitializeComponent();

        // Every subscription below is added to d, so deactivation disposes all of them and a later
        // activation builds them again from scratch.
        this.WhenActivated(d =>
        {
            HideWindowWhenRecorderIsActive()
                .DisposeWith(d);

            // Watches the ScriptDocuments property itself, and Switch follows whichever collection
            // instance is current. For each item, Transform builds a dock document, OnItemRemoved
            // clears its saved view state, and SubscribeMany listens to its Closed event. On
            // Closed, the latest view model's ClosingDocument decides, only a true result reaches
            // CloseDocument on the main thread, and a newer close replaces a pending decision.
            // Each change then replaces VisibleDockables with a new list.
            this.WhenAnyValue(v => v.ViewModel!.ScriptDocuments, docs => docs.ToObservableChangeSet())
                .Switch()
                .Transform(scriptDocument =>
                {
                    // Each script document gets its own freshly parsed dock document. Tag holds
                    // the script document and is the link back to it used by removal, closing and
                    // the active-document binding.
                    var document = AvaloniaRuntimeXamlLoader.Parse<StudioDockDocument>(_documentXaml);

                    document.Tag = scriptDocument;

                    // Title is the name plus an asterisk while dirty. For example, Name "Main"
                    // with IsDirty true shows "Main*". This binding is disposed with the
                    // activation scope.
                    scriptDocument
                        .WhenAnyValue(s => s.Name, s => s.IsDirty,
                            (name, isDirty) => isDirty ? $"{name}*" : name)
                        .BindTo(document, x => x.Title)
                        .DisposeWith(d);

                    // Documents stay inside the dock, because floating is switched off for each
                    // one.
                    document.CanFloat = false;

                    return document;
                })
                .OnItemRemoved(doc =>
                {
                    // With the true flag, this also runs for every remaining document when the
                    // pipeline is unsubscribed on deactivation, so their saved view state is
                    // deleted then as well.
                    if (doc.Tag is ScriptDocumentViewModel vm)
                    {
                        ScriptDocumentView.DeleteState(vm);
                    }
                }, true)
                .SubscribeMany(document => Observable.FromEventPattern(
                        handler => document.Closed += handler,
                        handler => document.Closed -= handler)
                    .Select(pattern => pattern.Sender)
                    .WhereNotNull()
                    .Cast<StudioDockDocument>()
                    .Select(c => c.Tag)
                    .WhereNotNull()
                    .Cast<ScriptDocumentViewModel>()
                    .WithLatestFrom(
                        this.WhenAnyValue(v => v.ViewModel).WhereNotNull(),
                        (scriptDocument, viewModel) =>
                            viewModel!.ClosingDocument.Execute(scriptDocument).Select(result =>
                                (scriptDocument, result)))
                    .Switch()
                    .Where(tuple => tuple.result)
                    .Select(tuple => tuple.scriptDocument)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .InvokeCommand(this, v => v.ViewModel!.CloseDocument))
                .ToCollection()
                .Select(collection => new List<IDockable>(collection))
                .BindTo(this, v => v.ScriptDocumentsDock.VisibleDockables)
                .DisposeWith(d);

            // Two-way link between the view model's ActiveDocument and the dock's ActiveDockable.
            // Toward the view, the script document is looked up by Tag among the visible dock
            // documents, giving null if none matches or the list is null. Back toward the view
            // model, any dockable that is not a StudioDockDocument tagged with a
            // ScriptDocumentViewModel becomes null.
            this.Bind(ViewModel,
                vm => vm.ActiveDocument,
                v => v.ScriptDocumentsDock.ActiveDockable,
                scriptDocument => ScriptDocumentsDock.VisibleDockables?
                    .OfType<StudioDockDocument>()
                    .FirstOrDefault(dock => scriptDocument == dock.Tag),
                dockDocument => (dockDocument as StudioDockDocument)?.Tag as ScriptDocumentViewModel)
                .DisposeWith(d);

            // The loading indicator and its message follow the view model one way.
            this.OneWayBind(ViewModel, vm => vm.IsLoading, v => v.Loading.IsBusy)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.LoadingMessage, v => v.LoadingMessage.Text)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.NotificationPanelViewModel,
                    v => v.notificationPanelView.ViewModel)
                .DisposeWith(d);


            // Tool dockables carry their panel view models in Tag, the same way dock documents
            // carry script documents. The bindings below repeat this for each tool.
            this.OneWayBind(
                    ViewModel,
                    vm => vm.ActivityPanelViewModel,
                    v => v.ActivitiesTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.ProjectTreePanelViewModel,
                    v => v.ProjectTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.StepPropertiesPanelViewModel,
                    v => v.StepPropertiesTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.VariablesPanelViewModel,
                    v => v.variablesTab.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.NamespacesPanelViewModel,
                    v => v.namespaxesTab.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.ScriptParametersPanelViewModel,
                    v => v.ScriptParametersTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.UserVariablesViewModel,
                    v => v.UserVariablesTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.ErrorPanelViewModel,
                    v => v.ErrorsTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.LogPanelViewModel,
                    v => v.LogsTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.BreakpointsPanelViewModel,
                    v => v.BreakpointsTool.Tag)
                .DisposeWith(d);
            
            this.OneWayBind(
                    ViewModel,
                    vm => vm.ContextVariablesPanelViewModel,
                    v => v.ContextTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.WatchPanelViewModel,
                    v => v.WatchTool.Tag)
                .DisposeWith(d);

            this.OneWayBind(
                    ViewModel,
                    vm => vm.SearchResultViewModel,
                    v => v.SearchResultTool.Tag)
                .DisposeWith(d);

            // The context variables tool appears in the bottom dock only while its panel view
            // model is valid. AddIfMissing keeps a repeated true from adding it twice, and Remove
            // on an absent item changes nothing.
            this.WhenAnyValue(v => v.ViewModel!.ContextVariablesPanelViewModel.IsValid)
                .Subscribe(isValid =>
                {
                    if (isValid)
                    {
                        BottomToolDock.VisibleDockables.AddIfMissing(ContextTool);
                    }
                    else
                    {
                        BottomToolDock.VisibleDockables.Remove(ContextTool);
                    }
                })
                .DisposeWith(d);

            // The same rule applies to the watch tool, driven by the watch panel's IsValid.
            this.WhenAnyValue(v => v.ViewModel!.WatchPanelViewModel.IsValid)
                .Subscribe(isValid =>
                {
                    if (isValid)
                    {
                        BottomToolDock.VisibleDockables.AddIfMissing(WatchTool);
                    }
                    else
                    {
                        BottomToolDock.VisibleDockables.Remove(WatchTool);
                    }
                })
                .DisposeWith(d);

            // Tool titles are bound each time the project dock raises Loaded. They use the
            // activation scope d, so those bindings end with it too.
            ProjectDock.GetObservable(LoadedEvent)
                .Subscribe(_ => { BindToolTitles(d); })
                .DisposeWith(d);

            // Toolbar buttons take their commands, and their enabled state from CanExecute, from
            // the view model.
            this.BindCommand(ViewModel, vm => vm.StartScript, v => v.StartScriptButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.StartDebug, v => v.StartDebugButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.PauseExecution, v => v.PauseExecutionButton)
                .DisposeWith(d);
            
            this.BindCommand(ViewModel, vm => vm.StopExecution, v => v.StopExecutionButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.ContinueExecution, v => v.ContinueExecutionButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Undo, v => v.UndoButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Redo, v => v.RedoButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.StartWebRecorder, v => v.StartWebRecorderMenuItem)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.RunScrapingDataMaster, v => v.LaunchScrapingMasterButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.Search, v => v.SearchButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.AnalyzeProject, v => v.AnalyzeProjectButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenCatalog, v => v.OpenCatalogButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenProjectLog, v => v.OpenLogButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.SaveAsTemplateCommand, v => v.createUserTemplateButton)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.OpenGit, v => v.OpenGitButton)
                .DisposeWith(d);

            // Skip(1) drops the value reported on subscription, so only a later change to checked
            // starts the profiler. A null IsChecked matches neither this pipeline nor the stop
            // pipeline below.
            this.WhenAnyValue(v => v.ProfilerButton.IsChecked)
                .Skip(1)
                .Where(isChecked => isChecked == true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel!.StartProfiler)
                .DisposeWith(d);

            this.WhenAnyValue(v => v.ProfilerButton.IsChecked)
                .Skip(1)
                .Where(isChecked => isChecked == false)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel!.StopProfiler)
                .DisposeWith(d);

            // The tooltip shows the stop text while the button is checked and the start text
            // otherwise, including for null.
            this.WhenAnyValue(v => v.ProfilerButton.IsChecked)
                .Select(isChecked => isChecked == true
                    ? Studio.Localization.UIElements.ProjectWindow_StopProfilerButton
                    : Studio.Localization.UIElements.ProjectWindow_StartProfilerButton)
                .Subscribe(tip => { ToolTip.SetTip(ProfilerButton, tip); })
                .DisposeWith(d);

            // Every reported value, starting with the initial one, sets the toggle back to
            // unchecked.
            this.WhenAnyValue(v => v.ProfilerButton.IsChecked)
                .Subscribe(_ => { ProfilerButton.IsChecked = false; })
                .DisposeWith(d);

            // Key presses are taken from the hosting window rather than this control, so the
            // shortcuts fire wherever focus is inside that window. Publish().RefCount() shares one
            // event subscription among all the filters below.
            var keyDownStream = this.GetWindow()
                .GetObservable(KeyDownEvent)
                .Publish()
                .RefCount();

            // Modifiers are compared for equality, so this stream holds only keys pressed with no
            // modifier at all. F5 with Ctrl or Shift goes to the streams further down instead.
            var plainKeyDownStream = keyDownStream
                .Where(e => e.KeyModifiers == KeyModifiers.None)
                .Publish()
                .RefCount();

            plainKeyDownStream
                .Where(args => args.Key == Key.F5)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.StartScript)
                .DisposeWith(d);

            plainKeyDownStream
                .Where(args => args.Key == Key.F7)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.StartDebug)
                .DisposeWith(d);

            // Commands reached through ActiveDocument are looked up on the current active
            // document, so the shortcut follows whichever document is active.
            plainKeyDownStream
                .Where(args => args.Key == Key.F9)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.ToggleStepsBreakpoints)
                .DisposeWith(d);

            plainKeyDownStream
                .Where(args => args.Key == Key.F11)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.NextStep)
                .DisposeWith(d);

            plainKeyDownStream
                .Where(args => args.Key == Key.Delete)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.Delete)
                .DisposeWith(d);

            // This stream takes exactly Ctrl. Ctrl+Shift combinations fall only into the
            // Ctrl+Shift stream further down.
            var ctrlKeyDownStream = keyDownStream
                .Where(e => e.KeyModifiers == KeyModifiers.Control)
                .Publish()
                .RefCount();

            // Ctrl+C and Ctrl+Insert pass false to CutOrCopy, while Ctrl+X passes true, so the
            // flag alone separates the two actions.
            ctrlKeyDownStream
                .Where(args => args.Key == Key.C)
                .Select(_ => false)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.CutOrCopy)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.Insert)
                .Select(_ => false)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.CutOrCopy)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.X)
                .Select(_ => true)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.CutOrCopy)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.V)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.PasteSteps)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.P)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.PauseExecution)
                .DisposeWith(d);

            // Ctrl+F5 continues execution, while plain F5 starts the script and Shift+F5 stops it.
            ctrlKeyDownStream
                .Where(args => args.Key == Key.F5)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ContinueExecution)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.E)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.AnalyzeProject)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.L)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.OpenProjectLog)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.Z)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.Undo)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.Y)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.Redo)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.D)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.ToggleStepsEnabled)
                .DisposeWith(d);

            // Only this shortcut marks the event handled, before the command runs, so later
            // handlers of the same key press see it as consumed.
            ctrlKeyDownStream
                .Where(args => args.Key == Key.G)
                .Do(args => args.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, v => v.ViewModel!.ActiveDocument.GoToStep)
                .DisposeWith(d);

            // Toggling file breakpoints is an async method rather than a command, so it is called
            // directly on the active document. The null filter skips presses made while no
            // document is active.
            ctrlKeyDownStream
                .Where(args => args.Key == Key.W)
                .Select(_ => ViewModel?.ActiveDocument)
                .WhereNotNull()
                .Subscribe(async scriptDocument => await scriptDocument.ToggleFilesBreakpointsAsync())
                .DisposeWith(d);

            var shiftKeyDownStream = keyDownStream
                .Where(e => e.KeyModifiers == KeyModifiers.Shift)
                .Publish()
                .RefCount();

            shiftKeyDownStream
                .Where(args => args.Key == Key.F5)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.StopExecution)
                .DisposeWith(d);

            ctrlKeyDownStream
                .Where(args => args.Key == Key.F)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.Search)
                .DisposeWith(d);

            // Shift+Insert pastes the same way Ctrl+V does.
            shiftKeyDownStream
                .Where(args => args.Key == Key.Insert)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, x => x.ViewModel!.ActiveDocument.PasteSteps)
                .DisposeWith(d);

            // Ctrl+Shift shortcuts only change the visible panel: each passes a tool dockable as
            // the parameter of the layout's Navigate command.
            var ctrlShiftKeyDownStream = keyDownStream
                .Where(e => e.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                .Publish()
                .RefCount();

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.P)
                .Select(_ => ScriptParametersTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.V)
                .Select(_ => UserVariablesTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.E)
                .Select(_ => ErrorsTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.L)
                .Select(_ => LogsTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.B)
                .Select(_ => BreakpointsTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.S)
                .Select(_ => SearchResultTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.A)
                .Select(_ => ActivitiesTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.R)
                .Select(_ => ProjectTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.C)
                .Select(_ => StepPropertiesTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.F)
                .Select(_ => variablesTab)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.U)
                .Select(_ => namespaxesTab)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            ctrlShiftKeyDownStream
                .Where(args => args.Key == Key.W)
                .Select(_ => WatchTool)
                .InvokeCommand(this, x => x.ProjectDock.Layout.Navigate)
                .DisposeWith(d);

            // An extension method binds the file creation interaction, and its subscription is
            // disposed with the rest.
            this.BindFileCreationInteraction(ViewModel)
                .DisposeWith(d);

            // Multi-select open picker. Entries that are null or have no local file system path
            // are skipped. The output is null rather than an empty array when nothing usable
            // remains, for example after cancelling or picking only non-local files.
            this.BindInteraction(ViewModel,
                    vm => vm.ShowMultipleFileSelectionDialog,
                    async interaction =>
                    {
                        FilePickerOpenOptions options = new()
                        {
                            Title = Studio.Localization.UIElements.MainWindow_Open,
                            AllowMultiple = true,
                            FileTypeFilter = FileDialogHelper.ParseFilters(Studio.Localization.UIElements
                                .OpenFileDialog_Filter),
                        };

                        List<string> paths = new();
                        // The picker is hosted by the view's window, and the interaction stays
                        // pending until the picker closes.
                        var files = await this.GetWindow().StorageProvider.OpenFilePickerAsync(options);
                        if (files.Count > 0)
                        {
                            foreach (var fi in files)
                            {
                                if (fi is null)
                                {
                                    continue;
                                }

                                var path = fi.TryGetLocalPath();
                                if (!string.IsNullOrEmpty(path))
                                {
                                    paths.Add(path);
                                }
                            }
                        }

                        interaction.SetOutput(paths.Count > 0 ? paths.ToArray() : null);
                    })
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.ShowFileSavingDialog,
                    async interaction =>
                    {
                        // Save picker with a default extension. The output path is null when the
                        // picker is cancelled or the chosen file has no local path.
                        var options = new FilePickerSaveOptions
                        {
                            Title = Studio.Localization.UIElements.MainWindow_SaveAs,
                            FileTypeChoices = FileDialogHelper.ParseFilters(Studio.Localization.UIElements
                                .SaveFileDialog_Evvivio_Filter),
                            DefaultExtension = "evvivio"
                        };

                        var file = await this.GetWindow().StorageProvider.SaveFilePickerAsync(options);
                        var path = file?.TryGetLocalPath();

                        interaction.SetOutput(path);
                    })
                .DisposeWith(d);

            // The remaining dialogs are served by separate handler methods of this view, each
            // bound for the activation scope.
            this.BindInteraction(ViewModel,
                    vm => vm.ShowFileRenameDialog,
                    HandleShowScriptRenameDialogInteraction)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.CollapseStudio,
                    CollapseMainWindowHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.RestoreStudio,
                    RestoreMainWindowHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.ShowCreateUserTemplateDialog,
                    ShowCreateUserTemplateDialogHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.SaveChangesInScriptsAndProjectDialog,
                    SaveChangesInCreateTemplateDialogHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.SaveChangesInClosingDocumentDialog,
                    SaveChangesInClosingDocumentDialogHandler)
                .DisposeWith(d);

            this.BindInteraction(ViewModel,
                    vm => vm.ShowSearchDialog,
                    ShowSearchDialogHandler)
                .DisposeWith(d);

            // Runs on the main thread because it touches the dock layout. It navigates to the
            // search results tool only if a layout exists and Navigate can execute. The output is
            // set either way, so the view model's pending call completes.
            this.BindInteraction(ViewModel,
                    vm => vm.SetActivePanelResult,
                    interaction => Observable.Start(() =>
                    {
                        if (ProjectDock.Layout is { } layout &&
                            layout.Navigate.CanExecute(SearchResultTool))
                        {
                            layout.Navigate.Execute(SearchResultTool);
                        }

                        interaction.SetOutput(Unit.Default);
                    }, RxApp.MainThreadScheduler))
                .DisposeWith(d);
        });
    }
}
