using System.Reactive;
using ReactiveUI;
using Studio.Project;
using Studio.Settings;
using UI.Core;

namespace Studio.ViewModels.Creation;

/// <summary>
/// The file creation wizard: its pages are shown through <see cref="Router"/>, first the choice of
/// a script or a project, then the page that creates it.
/// </summary>
public class FileCreationHostViewModel : ViewModelBase, IScreen
{
    public FileCreationHostViewModel(IScriptTemplateManager scriptTemplates, IProjectTemplateManager projectTemplates,
        ApplicationSettings settings, string? projectFilePath)
    {
        ScriptTemplates = scriptTemplates;
        ProjectTemplates = projectTemplates;
        Settings = settings;
        ProjectFilePath = projectFilePath;
        Router.NavigationStack.Add(new CreationIntroPageViewModel(this));
    }

    public RoutingState Router { get; } = new();

    /// <summary>Asks for a folder; answers null when none is chosen.</summary>
    public Interaction<Unit, string?> SelectDirectoryInteraction { get; } = new();

    public IScriptTemplateManager ScriptTemplates { get; }

    public IProjectTemplateManager ProjectTemplates { get; }

    /// <summary>The default folders of new scripts and projects.</summary>
    public ApplicationSettings Settings { get; }

    /// <summary>The open project, which a new script can be added to.</summary>
    public string? ProjectFilePath { get; }

    /// <summary>The script or project file the wizard created.</summary>
    public string? CreatedFilePath { get; set; }

    /// <summary>Whether the created script was added to the open project.</summary>
    public bool AddedToProject { get; set; }
}
