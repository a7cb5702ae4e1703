/*
 * Part of the project screen view, a ReactiveUI user control whose view model is a
 * ProjectScreenViewModel. It holds a XAML template string for a single dock document and internal
 * fields that reference the screen's controls: toolbar buttons, a busy indicator with its message
 * text, the notification panel and the pieces of a Dock layout.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.ReactiveUI;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia.Controls;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Panels.Notifications;
using System;
using Studio.Controls;

namespace Studio.Views.ProjectScreen
{
    public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
    {
        #region document view xaml


        /// <summary>
        /// The template is a StudioDockDocument holding one ViewModelViewHost whose ViewModel binds
        /// to the document's Tag, so the view model placed in Tag decides which view the host
        /// shows. A null PageTransition swaps views without animation, and the stretch alignments
        /// make the hosted view fill the document.
        /// </summary>
        private const string _documentXaml =
            """
            <studio:StudioDockDocument xmlns="https://github.com/avaloniaui"
                                       xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                                       xmlns:studio="https://studio.example/studio"
                                       xmlns:rui ="http://reactiveui.net">
                <rui:ViewModelViewHost IsTabStop="False"
                                       PageTransition="{x:Null}"
                                       HorizontalContentAlignment="Stretch"
                                       VerticalContentAlignment="Stretch"
                                       ViewModel="{Binding Tag}"/>
            </studio:StudioDockDocument>
            """;

        #endregion

        /// <summary>
        /// These fields reference the loading indicator and its message, then the toolbar buttons
        /// for running, debugging, pausing, stopping, undo and redo, and further tools.
        /// </summary>
        internal UI.Controls.BusyIndicator Loading;
        internal TextBlock LoadingMessage;
        internal Button StartScriptButton;
        internal Button StartDebugButton;
        internal Button PauseExecutionButton;
        internal Button StopExecutionButton;
        internal Button ContinueExecutionButton;
        internal StackPanel UndoRedoPanel;
        internal Button UndoButton;
        internal Button RedoButton;
        internal Button RecorderButton;
        internal MenuItem StartWebRecorderMenuItem;
        internal Button LaunchScrapingMasterButton;
        internal Button SearchButton;
        internal Button AnalyzeProjectButton;
        internal Button OpenCatalogButton;
        internal Button OpenLogButton;
        internal Button OpenGitButton;
        internal Button createUserTemplateButton;
        internal ToggleButton ProfilerButton;
        internal NotificationPanelView notificationPanelView;
        /// <summary>
        /// The layout fields follow the Dock model's nesting: a DockControl, its RootDock, a
        /// ProportionalDock, and tool and document docks with their tools.
        /// </summary>
        internal DockControl ProjectDock;
        internal RootDock Root;
        internal ProportionalDock MainLayout;
        internal StudioDockTool ActivitiesTool;
        internal StudioDockTool ProjectTool;
        internal DocumentDock ScriptDocumentsDock;
        internal StudioDockTool StepPropertiesTool;
        internal StudioDockTool variablesTab;
        internal StudioDockTool namespaxesTab;
        internal ToolDock BottomToolDock;
        internal StudioDockTool ScriptParametersTool;
        internal StudioDockTool UserVariablesTool;
        internal StudioDockTool ErrorsTool;
        internal StudioDockTool LogsTool;
        internal StudioDockTool BreakpointsTool;
        internal StudioDockTool ContextTool;
        internal StudioDockTool WatchTool;
        internal StudioDockTool SearchResultTool;

        private static Action<object> arh;
    }
}
