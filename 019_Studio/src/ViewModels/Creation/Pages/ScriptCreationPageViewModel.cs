using ReactiveUI;
using Studio.Project;

namespace Studio.ViewModels.Creation;

/// <summary>The page that creates a script from a template, and adds it to the open project when asked.</summary>
public class ScriptCreationPageViewModel : FileCreationPageViewModel
{
    private bool _addToProject;

    public ScriptCreationPageViewModel(FileCreationHostViewModel host)
        : base(host, host.ProjectFilePath is { } project ? Path.GetDirectoryName(project)! : host.Settings.ScriptDefaultDirectoryPath)
    {
        _addToProject = host.ProjectFilePath is not null;
    }

    public override string UrlPathSegment => "script";

    /// <summary>Whether a project is open to add the script to.</summary>
    public bool CanAddToProject => Host.ProjectFilePath is not null;

    public bool AddToProject { get => _addToProject; set => this.RaiseAndSetIfChanged(ref _addToProject, value); }

    protected override async Task<IEnumerable<FileTemplate>> GetTemplatesAsync() => await Host.ScriptTemplates.GetTemplatesAsync();

    protected override async Task<string> CreateAsync()
    {
        var path = await Host.ScriptTemplates.CreateScriptAsync((ScriptTemplate)SelectedTemplate!, Location, Name.Trim());
        if (AddToProject && Host.ProjectFilePath is { } project)
        {
            Host.ScriptTemplates.AddScriptToProject(project, path);
            Host.AddedToProject = true;
        }
        return path;
    }
}
