using BR.Logic;
using BR.Logic.Savers;
// Inside Studio.Project the bare name Project is this namespace.
using ProjectModel = BR.Logic.Project;

namespace Studio.Project;

/// <summary>The templates of new projects, and the projects made from them.</summary>
public interface IProjectTemplateManager
{
    /// <summary>The built-in <see cref="ProjectTemplate.Empty"/> first, then the user's templates by name.</summary>
    Task<IReadOnlyList<ProjectTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates the project <paramref name="name"/> from the template: its project file
    /// <c>&lt;name&gt;.pixproj</c>, named <paramref name="name"/>, with the template's scripts and
    /// other files. Nothing is written when any of them is there already.
    /// </summary>
    /// <param name="location">The folder the project goes in, or the folder its own folder goes in.</param>
    /// <param name="createProjectDirectory">Whether the project gets its own folder, <c>&lt;location&gt;/&lt;name&gt;</c>, which must be new or empty.</param>
    /// <returns>The new project file's path.</returns>
    /// <exception cref="ArgumentException">The name can't be a file name.</exception>
    /// <exception cref="IOException">The folder holds a project, or a file of the template, already.</exception>
    Task<string> CreateProjectAsync(ProjectTemplate template, string location, string name, bool createProjectDirectory,
        CancellationToken cancellationToken = default);

    /// <summary>Saves the project, with every file of its folder but hidden ones, as a new user template.</summary>
    Task<ProjectTemplate> SaveAsTemplateAsync(string projectFilePath, TemplateDescription description, CancellationToken cancellationToken = default);
}

/// <summary><see cref="IProjectTemplateManager"/> over the template archives of a folder (<see cref="TemplateArchive"/>).</summary>
public class ProjectTemplateManager : IProjectTemplateManager
{
    /// <summary>The main script of a project made from <see cref="ProjectTemplate.Empty"/>.</summary>
    public const string MainScriptName = "Main" + FileSaver.ScriptExtension;

    public ProjectTemplateManager()
        : this(TemplateArchive.DefaultFolder)
    {
    }

    public ProjectTemplateManager(string templatesFolder)
    {
        TemplatesFolder = templatesFolder;
    }

    /// <summary>The folder the user's templates are kept in.</summary>
    public string TemplatesFolder { get; }

    public Task<IReadOnlyList<ProjectTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default)
        => Task.Run<IReadOnlyList<ProjectTemplate>>(
            () => TemplateArchive.ReadAll(TemplatesFolder, TemplateKind.Project)
                .Select(t => new ProjectTemplate(t.Manifest.Name, t.Manifest.Description, t.Manifest.Version, t.Path))
                .Prepend(ProjectTemplate.Empty)
                .ToList(),
            cancellationToken);

    public Task<string> CreateProjectAsync(ProjectTemplate template, string location, string name, bool createProjectDirectory,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentException.ThrowIfNullOrWhiteSpace(location);
        FileNames.Check(name, nameof(name));
        return Task.Run(() =>
        {
            var folder = Path.GetFullPath(createProjectDirectory ? Path.Combine(location, name) : location);
            if (createProjectDirectory && Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any())
            {
                throw new IOException($"{folder} is there already and is not empty.");
            }

            if (Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*" + FileSaver.ProjectExtension).FirstOrDefault() is { } existing)
            {
                throw new IOException($"{folder} holds the project {existing} already.");
            }

            Directory.CreateDirectory(folder);
            var projectFileName = name + FileSaver.ProjectExtension;
            if (template.ArchivePath is { } archive)
            {
                var projectFile = TemplateArchive.Extract(archive, folder, projectFileName);
                var saver = new FileSaver(projectFile);
                Exception? error = null;
                var project = saver.ReadProject(ref error) ?? throw error ?? new InvalidDataException($"{projectFile} could not be read.");
                project.Name = name;
                saver.SaveProject(project);
                return projectFile;
            }

            return CreateEmpty(folder, projectFileName, name);
        }, cancellationToken);
    }

    public Task<ProjectTemplate> SaveAsTemplateAsync(string projectFilePath, TemplateDescription description, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(description);
        ArgumentException.ThrowIfNullOrWhiteSpace(description.Name, nameof(description));
        return Task.Run(() =>
        {
            var saver = new FileSaver(projectFilePath);
            var projectFile = Path.GetFullPath(saver.ProjectFilePath);
            var folder = saver.ProjectDirectory;
            var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => (File: f, EntryName: Path.GetRelativePath(folder, f).Replace('\\', '/')))
                .Where(f => !f.EntryName.Split('/').Any(part => part.StartsWith('.')))
                .ToList();
            var manifest = new TemplateArchive.Manifest(TemplateKind.Project, description.Name, description.Description ?? "", description.Version ?? "",
                Path.GetRelativePath(folder, projectFile).Replace('\\', '/'));
            var path = TemplateArchive.Write(TemplatesFolder, manifest, files);
            return new ProjectTemplate(manifest.Name, manifest.Description, manifest.Version, path);
        }, cancellationToken);
    }

    private static string CreateEmpty(string folder, string projectFileName, string name)
    {
        var projectFile = Path.Combine(folder, projectFileName);
        var script = Path.Combine(folder, MainScriptName);
        if (File.Exists(projectFile) || File.Exists(script))
        {
            throw new IOException($"{(File.Exists(projectFile) ? projectFile : script)} is there already.");
        }

        var saver = new FileSaver(projectFile);
        saver.SaveScript(new Script(), script);
        saver.SaveProject(new ProjectModel
        {
            Name = name,
            Files = { new ProjectFile { Path = MainScriptName, IsMain = true } }
        });
        return projectFile;
    }
}
