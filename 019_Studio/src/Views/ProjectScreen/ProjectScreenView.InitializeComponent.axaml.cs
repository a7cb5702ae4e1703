/*
 * Builds the project screen's tree in code, then copies every named control into the partial
 * class's fields so the rest of the class can reach them. BuildLayout gets a null service
 * provider, which the tool content factories never read. A helper also turns key events into Unit
 * triggers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Core;
using Dock.Serializer;
using Microsoft.Extensions.DependencyInjection;
using EvvivioRpa.Nuget;
using Studio.ViewModels.ProjectScreen;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using Avalonia.Interactivity;
using UI.Controls;
using Avalonia.VisualTree;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Views.ProjectScreen.Panels.Notifications;
using Studio.Controls;
using Dock.Model;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    /// <summary>
    /// Builds the layout in code (BuildLayout) and then resolves every named control from this view's name scope. With
    /// loadXaml false nothing is loaded here, so the lookups only succeed if the tree was already
    /// built; any name missing from the scope leaves its field null rather than throwing. Each name
    /// must match the markup's Name exactly, including casing.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            BuildLayout(null!, this);

        Loading = this.FindNameScope()?.Find<BusyIndicator>(nameof(Loading));
        LoadingMessage = this.FindNameScope()?.Find<TextBlock>(nameof(LoadingMessage));
        StartScriptButton = this.FindNameScope()?.Find<Button>(nameof(StartScriptButton));
        StartDebugButton = this.FindNameScope()?.Find<Button>(nameof(StartDebugButton));
        PauseExecutionButton = this.FindNameScope()?.Find<Button>(nameof(PauseExecutionButton));
        StopExecutionButton = this.FindNameScope()?.Find<Button>(nameof(StopExecutionButton));
        ContinueExecutionButton = this.FindNameScope()?.Find<Button>(nameof(ContinueExecutionButton));
        UndoRedoPanel = this.FindNameScope()?.Find<StackPanel>(nameof(UndoRedoPanel));
        UndoButton = this.FindNameScope()?.Find<Button>(nameof(UndoButton));
        RedoButton = this.FindNameScope()?.Find<Button>(nameof(RedoButton));
        RecorderButton = this.FindNameScope()?.Find<Button>(nameof(RecorderButton));
        StartWebRecorderMenuItem = this.FindNameScope()?.Find<MenuItem>(nameof(StartWebRecorderMenuItem));
        LaunchScrapingMasterButton = this.FindNameScope()?.Find<Button>(nameof(LaunchScrapingMasterButton));
        SearchButton = this.FindNameScope()?.Find<Button>(nameof(SearchButton));
        AnalyzeProjectButton = this.FindNameScope()?.Find<Button>(nameof(AnalyzeProjectButton));
        OpenCatalogButton = this.FindNameScope()?.Find<Button>(nameof(OpenCatalogButton));
        OpenLogButton = this.FindNameScope()?.Find<Button>(nameof(OpenLogButton));
        OpenGitButton = this.FindNameScope()?.Find<Button>(nameof(OpenGitButton));
        createUserTemplateButton = this.FindNameScope()?.Find<Button>(nameof(createUserTemplateButton));
        ProfilerButton = this.FindNameScope()?.Find<ToggleButton>(nameof(ProfilerButton));
        notificationPanelView = this.FindNameScope()?.Find<NotificationPanelView>(nameof(notificationPanelView));
        ProjectDock = this.FindNameScope()?.Find<DockControl>(nameof(ProjectDock));
        Root = this.FindNameScope()?.Find<RootDock>(nameof(Root));
        MainLayout = this.FindNameScope()?.Find<ProportionalDock>(nameof(MainLayout));
        ActivitiesTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(ActivitiesTool));
        ProjectTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(ProjectTool));
        ScriptDocumentsDock = this.FindNameScope()?.Find<DocumentDock>(nameof(ScriptDocumentsDock));
        StepPropertiesTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(StepPropertiesTool));
        variablesTab = this.FindNameScope()?.Find<StudioDockTool>(nameof(variablesTab));
        namespaxesTab = this.FindNameScope()?.Find<StudioDockTool>(nameof(namespaxesTab));
        BottomToolDock = this.FindNameScope()?.Find<ToolDock>(nameof(BottomToolDock));
        ScriptParametersTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(ScriptParametersTool));
        UserVariablesTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(UserVariablesTool));
        ErrorsTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(ErrorsTool));
        LogsTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(LogsTool));
        BreakpointsTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(BreakpointsTool));
        ContextTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(ContextTool));
        WatchTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(WatchTool));
        SearchResultTool = this.FindNameScope()?.Find<StudioDockTool>(nameof(SearchResultTool));
    }

    /// <summary>
    /// Drops the key data and yields Unit, so a key stream can act as a plain trigger.
    /// </summary>
    internal static Unit KeyEventToUnit(KeyEventArgs args)
    {
        // Always the one shared Unit.Default, so every key press yields an equal value whatever
        // key it was.
        return Unit.Default;
    }
}
