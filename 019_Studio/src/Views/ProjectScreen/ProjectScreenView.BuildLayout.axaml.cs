/*
 * Builds the project screen's whole visual tree in code and attaches it to the given view. A busy
 * indicator is the root; inside it, a margin grid holds a toolbar, a notification panel and a dock
 * layout of tool panes around a script document area. One name scope set on the view collects each
 * element passed to the local Register helper, so name lookups and the separator's ElementName
 * bindings resolve against it. The scope is completed only after the toolbar, panels and dock
 * layout are all assembled.
 */
using System;
using AnimatedImage.Avalonia;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Avalonia.Core;
using Studio.Controls;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen;
using Studio.Views.ProjectScreen.Panels.Notifications;
using UI.Controls;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    /// <summary>
    /// Works on the passed view, not on an instance, and sets its background, resources and content
    /// directly.
    /// </summary>
    internal static void BuildLayout(IServiceProvider serviceProvider, ProjectScreenView view)
    {
        // Attaching the scope to the view is what lets elements registered below be found by name
        // from the view.
        var nameScope = new NameScope();
        NameScope.SetNameScope(view, nameScope);

        // The name must be set before the call; the null-forgiving operator hides a missing name,
        // and a name must be unique within the scope.
        void Register(StyledElement element)
        {
            nameScope.Register(element.Name!, element);
        }

        // Every button gets the "toolbar" class first, then the extra classes in order. For
        // example, ("StartScriptButton", tip, "start", "invisible") yields the classes toolbar,
        // start and invisible, and the button is registered under StartScriptButton.
        Button CreateToolBarButton(string name, string toolTip, params string[] classes)
        {
            var button = new Button { Name = name };
            Register(button);
            button.Classes.Add("toolbar");
            foreach (var buttonClass in classes)
            {
                button.Classes.Add(buttonClass);
            }
            ToolTip.SetTip(button, toolTip);
            return button;
        }

        // Separators get no name and are not registered, so they cannot be looked up by name
        // later.
        Separator CreateToolBarSeparator()
        {
            var separator = new Separator();
            separator.Classes.Add("toolbar");
            return separator;
        }

        // Tools are never closable. Title and CanFloat are changed only when the caller asks, so
        // otherwise the tool keeps its defaults. Content holds the factory delegate itself, not a
        // built control.
        StudioDockTool CreateTool(string name, Func<IServiceProvider, object> content, string? title = null, bool canFloat = true)
        {
            var tool = new StudioDockTool { Name = name };
            Register(tool);
            if (title != null)
            {
                tool.Title = title;
            }
            tool.CanClose = false;
            if (!canFloat)
            {
                tool.CanFloat = false;
            }
            tool.Content = content;
            return tool;
        }

        // Binding to the resource observable keeps the background in step if the "Layout.Accent"
        // resource changes.
        view.Bind(BackgroundProperty, view.GetResourceObservable("Layout.Accent"));
        // The value must stay a double literal: the toolbar panels unbox it with a (double) cast,
        // and a boxed int would throw InvalidCastException there.
        view.Resources.Add("ToolBarSpacing", 12d);

        // The busy indicator is the view's root content; the rest of the layout becomes its
        // Content further down.
        var loading = new BusyIndicator { Name = "Loading" };
        view.Content = loading;
        Register(loading);

        // This theme forces the indicator's progress bar to be non-indeterminate and hidden, so
        // while busy only the spinner and message show.
        var progressBarTheme = new ControlTheme(typeof(ProgressBar));
        progressBarTheme.Setters.Add(new Setter(ProgressBar.IsIndeterminateProperty, false));
        progressBarTheme.Setters.Add(new Setter(IsVisibleProperty, false));
        loading.ProgressBarTheme = progressBarTheme;

        var busyContent = new StackPanel();
        loading.BusyContent = busyContent;

        var spinner = new Image { Width = 100d, Height = 100d };
        ImageBehavior.SetAnimatedSource(spinner, new Uri("avares://UI.Avalonia/Assets/Spinner.gif", UriKind.RelativeOrAbsolute));
        busyContent.Children.Add(spinner);

        // LoadingMessage is registered so other code can find it by name.
        var loadingMessage = new TextBlock
        {
            Name = "LoadingMessage",
            Margin = new Thickness(4d),
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        Register(loadingMessage);
        busyContent.Children.Add(loadingMessage);

        // The 10-pixel margin surrounds a grid with a flexible top row and a 30-pixel bottom row,
        // and 30-pixel side columns around a flexible middle.
        var rootGrid = new Grid
        {
            Margin = new Thickness(10d),
            RowDefinitions = new RowDefinitions("*,30"),
            ColumnDefinitions = new ColumnDefinitions("30,*,30")
        };
        loading.Content = rootGrid;

        // The three white panels fill the two top corner columns and the whole bottom row. The
        // dock panel added after them spans every cell and is drawn above them.
        var topLeftPanel = new Panel { Background = new ImmutableSolidColorBrush(Colors.White) };
        Grid.SetRow(topLeftPanel, 0);
        Grid.SetColumn(topLeftPanel, 0);
        rootGrid.Children.Add(topLeftPanel);

        var topRightPanel = new Panel { Background = new ImmutableSolidColorBrush(Colors.White) };
        Grid.SetRow(topRightPanel, 0);
        Grid.SetColumn(topRightPanel, 2);
        rootGrid.Children.Add(topRightPanel);

        var bottomPanel = new Panel { Background = new ImmutableSolidColorBrush(Colors.White) };
        Grid.SetRow(bottomPanel, 1);
        Grid.SetColumn(bottomPanel, 0);
        Grid.SetColumnSpan(bottomPanel, 3);
        rootGrid.Children.Add(bottomPanel);

        var mainDockPanel = new DockPanel();
        Grid.SetRowSpan(mainDockPanel, 2);
        Grid.SetColumnSpan(mainDockPanel, 3);
        rootGrid.Children.Add(mainDockPanel);

        // A 68-pixel bar docked to the top takes its background from the ToolBarBackgroundBrush
        // resource.
        var toolBarPanel = new Panel
        {
            Height = 68d,
            Margin = new Thickness(0d, 0d, 0d, 4d)
        };
        toolBarPanel.Bind(Panel.BackgroundProperty, toolBarPanel.GetResourceObservable("ToolBarBackgroundBrush"));
        DockPanel.SetDock(toolBarPanel, Avalonia.Controls.Dock.Top);
        mainDockPanel.Children.Add(toolBarPanel);

        // The spacing is read back from the resource added above, so both button rows share the
        // 12-pixel gap.
        var toolBar = new StackPanel
        {
            Margin = new Thickness(16d, 0d, 0d, 0d),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Spacing = (double)view.Resources["ToolBarSpacing"]!
        };
        toolBarPanel.Children.Add(toolBar);

        // All five run-control buttons start with the "invisible" class, as do the analyze button
        // later on.
        toolBar.Children.Add(CreateToolBarButton("StartScriptButton", UIElements.ProjectWindow_StartButton, "start", "invisible"));
        toolBar.Children.Add(CreateToolBarButton("StartDebugButton", UIElements.ProjectWindow_DebugButton, "debug", "invisible"));
        toolBar.Children.Add(CreateToolBarButton("PauseExecutionButton", UIElements.ProjectWindow_PauseButton, "pause", "invisible"));
        toolBar.Children.Add(CreateToolBarButton("StopExecutionButton", UIElements.ProjectWindow_StopButton, "stop", "invisible"));
        toolBar.Children.Add(CreateToolBarButton("ContinueExecutionButton", UIElements.ProjectWindow_ContinueButton, "continue", "invisible"));

        var executionSeparator = CreateToolBarSeparator();
        // The separator after the run controls shows while at least one of them is visible and
        // hides when all five are hidden. The ElementName bindings resolve through the name scope
        // they are given, so these names must match the registered button names exactly.
        executionSeparator.Bind(IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.Or,
            Bindings =
            {
                new Binding { ElementName = "StartScriptButton", Path = "IsVisible", NameScope = new(nameScope) },
                new Binding { ElementName = "StartDebugButton", Path = "IsVisible", NameScope = new(nameScope) },
                new Binding { ElementName = "PauseExecutionButton", Path = "IsVisible", NameScope = new(nameScope) },
                new Binding { ElementName = "StopExecutionButton", Path = "IsVisible", NameScope = new(nameScope) },
                new Binding { ElementName = "ContinueExecutionButton", Path = "IsVisible", NameScope = new(nameScope) }
            }
        });
        toolBar.Children.Add(executionSeparator);

        // Undo, redo and their trailing separator sit in one registered panel, so the group can be
        // reached by name as a unit.
        var undoRedoPanel = new StackPanel
        {
            Name = "UndoRedoPanel",
            Orientation = Orientation.Horizontal,
            Spacing = (double)view.Resources["ToolBarSpacing"]!
        };
        Register(undoRedoPanel);
        toolBar.Children.Add(undoRedoPanel);
        undoRedoPanel.Children.Add(CreateToolBarButton("UndoButton", UIElements.ProjectScreen_Undo_Tooltip, "undo"));
        undoRedoPanel.Children.Add(CreateToolBarButton("RedoButton", UIElements.ProjectScreen_Redo_Tooltip, "redo"));
        undoRedoPanel.Children.Add(CreateToolBarSeparator());

        // The recorder button opens a menu below itself. Its single item, the web recorder entry,
        // is registered so its own handler can be found by name.
        var recorderButton = CreateToolBarButton("RecorderButton", UIElements.ProjectWindow_RecorderButton, "recorder");
        var recorderFlyout = new MenuFlyout { Placement = PlacementMode.Bottom };
        var startWebRecorderMenuItem = new MenuItem
        {
            Name = "StartWebRecorderMenuItem",
            Header = UIElements.ProjectWindow_RecorderButton_WebRecorder
        };
        Register(startWebRecorderMenuItem);
        recorderFlyout.Items.Add(startWebRecorderMenuItem);
        recorderButton.Flyout = recorderFlyout;
        toolBar.Children.Add(recorderButton);

        toolBar.Children.Add(CreateToolBarButton("LaunchScrapingMasterButton", UIElements.ProjectWindow_RunScrapingDataMasterButton, "scrape"));
        toolBar.Children.Add(CreateToolBarSeparator());
        toolBar.Children.Add(CreateToolBarButton("SearchButton", UIElements.ProjectWindow_SearchButton, "search"));
        toolBar.Children.Add(CreateToolBarButton("AnalyzeProjectButton", UIElements.ProjectWindow_CheckProjectButton, "analyze", "invisible"));
        toolBar.Children.Add(CreateToolBarButton("OpenCatalogButton", UIElements.ProjectWindow_OpenCatalogProject, "catalog"));
        toolBar.Children.Add(CreateToolBarButton("OpenLogButton", UIElements.ProjectWindow_OpenProjectLog, "log"));
        toolBar.Children.Add(CreateToolBarButton("OpenGitButton", UIElements.ProjectWindow_ManageGitRepo, "git"));
        // This name starts with a lowercase letter; any lookup must use it exactly as written.
        toolBar.Children.Add(CreateToolBarButton("createUserTemplateButton", UIElements.ProjectWindow_CreateUserTemplate, "createUserTemplate"));
        toolBar.Children.Add(CreateToolBarSeparator());

        // The profiler is a toggle, so it is built by hand with the same "toolbar" class instead
        // of through the Button helper.
        var profilerButton = new ToggleButton { Name = "ProfilerButton" };
        Register(profilerButton);
        profilerButton.Classes.Add("toolbar");
        profilerButton.Classes.Add("profiler");
        ToolTip.SetTip(profilerButton, UIElements.ProjectWindow_ManageGitRepo);
        toolBar.Children.Add(profilerButton);

        // The panel is docked Top after the toolbar, so it stacks directly beneath it.
        var notificationPanelView = new NotificationPanelView
        {
            Name = "notificationPanelView",
            Margin = new Thickness(4d, 0d, 4d, 4d)
        };
        Register(notificationPanelView);
        DockPanel.SetDock(notificationPanelView, Avalonia.Controls.Dock.Top);
        mainDockPanel.Children.Add(notificationPanelView);

        // The dock control is the dock panel's last child, so it fills the space left under the
        // toolbar and notifications. Its layout is assigned only once the model tree is complete.
        var projectDock = new Dock.Avalonia.Controls.DockControl
        {
            Name = "ProjectDock",
            Margin = new Thickness(0d, 0d, 0d, 6d),
            InitializeFactory = true,
            InitializeLayout = true,
            Factory = new Dock.Model.Avalonia.Factory()
        };
        Register(projectDock);
        mainDockPanel.Children.Add(projectDock);

        var rootDock = new RootDock { Name = "Root" };
        Register(rootDock);

        var mainLayout = new ProportionalDock
        {
            Name = "MainLayout",
            Orientation = Dock.Model.Core.Orientation.Vertical
        };
        Register(mainLayout);
        // The root's default dockable is bound to the vertical main layout through a plain source
        // binding.
        rootDock.Bind(DockBase.DefaultDockableProperty, new Binding { Source = mainLayout });

        // Left tools, script documents and right tools sit side by side with splitters between
        // them. Each side dock requests a 0.25 proportion.
        var workspaceLayout = new ProportionalDock { Orientation = Dock.Model.Core.Orientation.Horizontal };

        var leftToolDock = new ToolDock
        {
            Alignment = Dock.Model.Core.Alignment.Left,
            CanClose = false,
            Proportion = 0.25
        };
        // VisibleDockables is assumed to exist on a fresh dock; the null-forgiving operator means
        // a null list would fail right here.
        leftToolDock.VisibleDockables!.Add(CreateTool("ActivitiesTool", BuildActivitiesContent, UIElements.ProjectWindow_TitleActivities));
        leftToolDock.VisibleDockables.Add(CreateTool("ProjectTool", BuildProjectContent, UIElements.ProjectWindow_TitleProject));
        workspaceLayout.VisibleDockables!.Add(leftToolDock);

        workspaceLayout.VisibleDockables.Add(new ProportionalDockSplitter());

        // The document area cannot be closed, collapsed or used to create documents from the dock
        // itself.
        var scriptDocumentsDock = new DocumentDock
        {
            Name = "ScriptDocumentsDock",
            CanClose = false,
            CanCreateDocument = false,
            IsCollapsable = false
        };
        Register(scriptDocumentsDock);
        workspaceLayout.VisibleDockables.Add(scriptDocumentsDock);

        workspaceLayout.VisibleDockables.Add(new ProportionalDockSplitter());

        var rightToolDock = new ToolDock
        {
            Alignment = Dock.Model.Core.Alignment.Right,
            CanClose = false,
            Proportion = 0.25
        };
        rightToolDock.VisibleDockables!.Add(CreateTool("StepPropertiesTool", BuildStepPropertiesContent, UIElements.ProjectWindow_TitleProperties));
        // These two tool names are registered exactly as spelled, and lookups must match that
        // spelling.
        rightToolDock.VisibleDockables.Add(CreateTool("variablesTab", BuildVariablesContent, UIElements.ProjectWindow_TitleVariables));
        rightToolDock.VisibleDockables.Add(CreateTool("namespaxesTab", BuildNamespacesContent, UIElements.ProjectWindow_TitleNamespaces));
        workspaceLayout.VisibleDockables.Add(rightToolDock);

        mainLayout.VisibleDockables!.Add(workspaceLayout);
        mainLayout.VisibleDockables.Add(new ProportionalDockSplitter());

        // Unlike the side docks, the bottom dock keeps its default CanClose and requests a 0.3
        // proportion. It is registered by name.
        var bottomToolDock = new ToolDock
        {
            Name = "BottomToolDock",
            Alignment = Dock.Model.Core.Alignment.Bottom,
            Proportion = 0.3
        };
        Register(bottomToolDock);
        // Tools created without a title keep whatever title the dock tool has by default.
        bottomToolDock.VisibleDockables!.Add(CreateTool("ScriptParametersTool", BuildScriptParametersContent));
        bottomToolDock.VisibleDockables.Add(CreateTool("UserVariablesTool", BuildUserVariablesContent));
        bottomToolDock.VisibleDockables.Add(CreateTool("ErrorsTool", BuildErrorsContent));
        bottomToolDock.VisibleDockables.Add(CreateTool("LogsTool", BuildLogsContent, UIElements.ProjectWindow_TitleLogs));
        bottomToolDock.VisibleDockables.Add(CreateTool("BreakpointsTool", BuildBreakpointsContent));
        // Context and Watch are the only tools here that cannot float.
        bottomToolDock.VisibleDockables.Add(CreateTool("ContextTool", BuildContextContent, canFloat: false));
        bottomToolDock.VisibleDockables.Add(CreateTool("WatchTool", BuildWatchContent, canFloat: false));
        bottomToolDock.VisibleDockables.Add(CreateTool("SearchResultTool", BuildSearchResultContent, UIElements.ProjectWindow_TitleSearchResult));
        mainLayout.VisibleDockables.Add(bottomToolDock);

        rootDock.VisibleDockables!.Add(mainLayout);
        // Assigning the layout last hands the dock control a fully populated tree.
        projectDock.Layout = rootDock;

        // Completing the scope closes it after every element has been registered.
        nameScope.Complete();
    }
}
