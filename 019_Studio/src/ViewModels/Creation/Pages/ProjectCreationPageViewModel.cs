using Studio.Project;

namespace Studio.ViewModels.Creation;

/// <summary>The page that creates a project, in a folder of its own, from a template.</summary>
public class ProjectCreationPageViewModel : FileCreationPageViewModel
{
    public ProjectCreationPageViewModel(FileCreationHostViewModel host)
        : base(host, host.Settings.ProjectDefaultDirectoryPath)
    {
    }

    public override string UrlPathSegment => "project";

    protected override async Task<IEnumerable<FileTemplate>> GetTemplatesAsync() => await Host.ProjectTemplates.GetTemplatesAsync();

    protected override Task<string> CreateAsync()
        => Host.ProjectTemplates.CreateProjectAsync((ProjectTemplate)SelectedTemplate!, Location, Name.Trim(), true);
}
