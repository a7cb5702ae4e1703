/*
 * Supplies the content factories for the screen's dock tools. Every factory ignores its
 * IServiceProvider and returns a host from CreateTagViewModelHost, so all tools get the same kind
 * of content. Only the Tag that the screen sets tells one tool from another.
 */
using Avalonia.ReactiveUI;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen;

public partial class ProjectScreenView : ReactiveUserControl<ProjectScreenViewModel>
{
    // The contents of the dock tools that BuildLayout makes: each shows the view of the panel
    // view model that the screen puts in the tool's Tag.
    private static object BuildActivitiesContent(IServiceProvider _) => CreateTagViewModelHost();
    /// <summary>
    /// All thirteen factories share one body, so a new tool needs only another line of this shape.
    /// A factory that needed services would have to use the provider, which these never read.
    /// </summary>
    private static object BuildProjectContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildStepPropertiesContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildVariablesContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildNamespacesContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildScriptParametersContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildUserVariablesContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildErrorsContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildLogsContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildBreakpointsContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildContextContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildWatchContent(IServiceProvider _) => CreateTagViewModelHost();
    private static object BuildSearchResultContent(IServiceProvider _) => CreateTagViewModelHost();
}
