using BR.Logic;
using BR.Logic.Savers;

namespace Studio.Project;

/// <summary>The templates of new scripts, and the scripts made from them.</summary>
public interface IScriptTemplateManager
{
    /// <summary>The built-in <see cref="ScriptTemplate.Empty"/> first, then the user's templates by name.</summary>
    Task<IReadOnlyList<ScriptTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates <c>&lt;name&gt;.pix</c> in <paramref name="directory"/> from the template, with the
    /// template's other files beside it. Nothing is written when any of them is there already.
    /// </summary>
    /// <param name="name">The script's name, with or without <c>.pix</c>.</param>
    /// <returns>The new script's path.</returns>
    /// <exception cref="ArgumentException">The name can't be a file name.</exception>
    /// <exception cref="IOException">A file of that name is there already.</exception>
    Task<string> CreateScriptAsync(ScriptTemplate template, string directory, string name, CancellationToken cancellationToken = default);

    /// <summary>Lists the script among the project's files (by its path relative to the project's folder), unless it is listed already.</summary>
    void AddScriptToProject(string projectFilePath, string scriptPath);

    /// <summary>Saves the script, and the other files it needs, as a new user template.</summary>
    Task<ScriptTemplate> SaveAsTemplateAsync(string scriptPath, TemplateDescription description, IEnumerable<string> otherFiles,
        CancellationToken cancellationToken = default);
}

/// <summary><see cref="IScriptTemplateManager"/> over the template archives of a folder (<see cref="TemplateArchive"/>).</summary>
public class ScriptTemplateManager : IScriptTemplateManager
{
    public ScriptTemplateManager()
        : this(TemplateArchive.DefaultFolder)
    {
    }

    public ScriptTemplateManager(string templatesFolder)
    {
        TemplatesFolder = templatesFolder;
    }

    /// <summary>The folder the user's templates are kept in.</summary>
    public string TemplatesFolder { get; }

    public Task<IReadOnlyList<ScriptTemplate>> GetTemplatesAsync(CancellationToken cancellationToken = default)
        => Task.Run<IReadOnlyList<ScriptTemplate>>(
            () => TemplateArchive.ReadAll(TemplatesFolder, TemplateKind.Script)
                .Select(t => new ScriptTemplate(t.Manifest.Name, t.Manifest.Description, t.Manifest.Version, t.Path))
                .Prepend(ScriptTemplate.Empty)
                .ToList(),
            cancellationToken);

    public Task<string> CreateScriptAsync(ScriptTemplate template, string directory, string name, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(template);
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        if (name.EndsWith(FileSaver.ScriptExtension, StringComparison.OrdinalIgnoreCase))
        {
            name = name[..^FileSaver.ScriptExtension.Length];
        }

        FileNames.Check(name, nameof(name));
        var fileName = name + FileSaver.ScriptExtension;
        return Task.Run(() =>
        {
            Directory.CreateDirectory(directory);
            if (template.ArchivePath is { } archive)
            {
                return TemplateArchive.Extract(archive, directory, fileName);
            }

            var path = Path.GetFullPath(Path.Combine(directory, fileName));
            if (File.Exists(path) || Directory.Exists(path))
            {
                throw new IOException($"{path} is there already.");
            }

            new FileSaver(path).SaveScript(new Script(), path);
            return path;
        }, cancellationToken);
    }

    public void AddScriptToProject(string projectFilePath, string scriptPath)
    {
        var saver = new FileSaver(projectFilePath);
        Exception? error = null;
        var project = saver.ReadProject(ref error);
        if (project is null)
        {
            throw error ?? new InvalidDataException($"{projectFilePath} could not be read.");
        }

        var relative = Path.GetRelativePath(saver.ProjectDirectory, Path.GetFullPath(scriptPath)).Replace('\\', '/');
        if (project.Files.Any(f => f.Path.Replace('\\', '/') == relative))
        {
            return;
        }

        // A project's first script is its main one.
        project.Files.Add(new ProjectFile { Path = relative, IsMain = project.Files.Count == 0 });
        saver.SaveProject(project);
    }

    public Task<ScriptTemplate> SaveAsTemplateAsync(string scriptPath, TemplateDescription description, IEnumerable<string> otherFiles,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(description);
        ArgumentException.ThrowIfNullOrWhiteSpace(description.Name, nameof(description));
        var others = otherFiles.ToList();
        return Task.Run(() =>
        {
            var script = Path.GetFullPath(scriptPath);
            var folder = Path.GetDirectoryName(script)!;
            var files = new List<(string File, string EntryName)> { (script, Path.GetFileName(script)) };
            foreach (var other in others.Select(Path.GetFullPath))
            {
                // A file under the script's folder keeps its place beside the script; any other goes next to it.
                var entries = Directory.Exists(other)
                    ? Directory.EnumerateFiles(other, "*", SearchOption.AllDirectories)
                        .Select(f => (f, Path.Combine(Path.GetFileName(other), Path.GetRelativePath(other, f))))
                    : [(other, Path.GetFileName(other))];
                foreach (var (file, entryName) in entries)
                {
                    var relative = Path.GetRelativePath(folder, file);
                    var name = relative.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relative) ? entryName : relative;
                    name = name.Replace('\\', '/');
                    if (files.Any(f => f.File == file))
                    {
                        continue;
                    }

                    if (files.Any(f => f.EntryName == name))
                    {
                        throw new ArgumentException($"Two files of the template would be {name}.", nameof(otherFiles));
                    }

                    files.Add((file, name));
                }
            }

            var manifest = new TemplateArchive.Manifest(TemplateKind.Script, description.Name, description.Description ?? "", description.Version ?? "",
                Path.GetFileName(script));
            var path = TemplateArchive.Write(TemplatesFolder, manifest, files);
            return new ScriptTemplate(manifest.Name, manifest.Description, manifest.Version, path);
        }, cancellationToken);
    }
}
