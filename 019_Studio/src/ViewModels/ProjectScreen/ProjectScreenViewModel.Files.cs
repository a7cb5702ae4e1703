using System.Reactive;
using System.Reactive.Linq;
using BR.Logic;
using BR.Logic.Savers;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project;
using Studio.Settings;
using Studio.ViewModels.Creation;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.ViewModels.ProjectScreen;

// The files of the project screen: the wizard that creates scripts and projects, and opening,
// saving and renaming script files.
public partial class ProjectScreenViewModel
{
    private readonly IScriptTemplateManager _scriptTemplates;
    private readonly IProjectTemplateManager _projectTemplates;
    private readonly ApplicationSettings _settings;

    /// <summary>Shows the file creation wizard, and opens what it creates.</summary>
    public ReactiveCommand<Unit, Unit> CreateFile { get; private set; } = null!;

    /// <summary>Asks for script or project files and opens them.</summary>
    public ReactiveCommand<Unit, Unit> OpenFiles { get; private set; } = null!;

    public ReactiveCommand<Unit, Unit> SaveDocument { get; private set; } = null!;

    /// <summary>Asks for a new file and saves the active document there; the document then stands for that file.</summary>
    public ReactiveCommand<Unit, Unit> SaveDocumentAs { get; private set; } = null!;

    /// <summary>Asks for a new name of the document's file, and renames the file.</summary>
    public ReactiveCommand<ScriptDocumentViewModel, Unit> RenameDocument { get; private set; } = null!;

    private void InitializeFiles()
    {
        var hasDocument = this.WhenAnyValue(x => x.ActiveDocument).Select(d => d is not null);
        CreateFile = ReactiveCommand.CreateFromTask(CreateFileAsync);
        OpenFiles = ReactiveCommand.CreateFromTask(async () =>
        {
            foreach (var path in await ShowMultipleFileSelectionDialog.Handle(Unit.Default) ?? Array.Empty<string>())
            {
                await OpenFileAsync(path);
            }
        });
        SaveDocument = ReactiveCommand.CreateFromTask(() => SaveAsync(ActiveDocument!), hasDocument);
        SaveDocumentAs = ReactiveCommand.CreateFromTask(async () =>
        {
            if (await ShowFileSavingDialog.Handle(Unit.Default) is { } path)
            {
                ActiveDocument!.FilePath = path;
                await SaveAsync(ActiveDocument);
            }
        }, hasDocument);
        RenameDocument = ReactiveCommand.CreateFromTask<ScriptDocumentViewModel>(RenameAsync);
    }

    /// <summary>
    /// Opens a project (<c>*.pixproj</c>: its files go to the project panel and its main script is
    /// opened) or a script; a script that is open already becomes the active document.
    /// </summary>
    public async Task OpenFileAsync(string path)
    {
        path = Path.GetFullPath(path);
        try
        {
            if (string.Equals(Path.GetExtension(path), FileSaver.ProjectExtension, StringComparison.OrdinalIgnoreCase))
            {
                var saver = new FileSaver(path);
                Exception? error = null;
                var project = saver.ReadProject(ref error) ?? throw new FileLoadException(error!.Message, path, error);
                ProjectTreePanelViewModel.Open(path, project);
                await OpenFileAsync(saver.GetMainScriptPath(project));
                return;
            }

            var open = ScriptDocuments.FirstOrDefault(d => string.Equals(d.FilePath, path, StringComparison.Ordinal));
            if (open is null)
            {
                open = new ScriptDocumentViewModel(path, new FileSaver(path).ReadScript(path));
                ScriptDocuments.Add(open);
            }
            ActiveDocument = open;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidDataException or Newtonsoft.Json.JsonException)
        {
            await MessageInteractions.Error.Handle(e as FileLoadException ?? new FileLoadException(e.Message, path, e));
        }
    }

    /// <summary>
    /// Whether the Studio may close: with changed documents it asks whether to save them first
    /// (yes saves them all, no leaves them, cancel keeps the Studio open).
    /// </summary>
    public async Task<bool> ConfirmExitAsync()
    {
        var changed = ScriptDocuments.Where(d => d.IsDirty).ToList();
        if (changed.Count == 0)
        {
            return true;
        }

        switch (await SaveChangesInScriptsAndProjectDialog.Handle(Unit.Default))
        {
            case true:
                foreach (var document in changed)
                {
                    await SaveAsync(document);
                }
                return changed.All(d => !d.IsDirty);
            case false:
                return true;
            default:
                return false;
        }
    }

    private async Task CreateFileAsync()
    {
        var wizard = new FileCreationHostViewModel(_scriptTemplates, _projectTemplates, _settings, ProjectTreePanelViewModel.ProjectFilePath);
        if (await ShowFileCreationDialogInteraction.Handle(wizard) && wizard.CreatedFilePath is { } path)
        {
            await OpenFileAsync(path);
            if (ProjectTreePanelViewModel.ProjectFilePath is { } project && wizard.AddedToProject)
            {
                await OpenFileAsync(project);
                await OpenFileAsync(path);
            }
        }
    }

    private static async Task SaveAsync(ScriptDocumentViewModel document)
    {
        try
        {
            document.Save();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            await MessageInteractions.FileSaveError.Handle(e);
        }
    }

    private async Task RenameAsync(ScriptDocumentViewModel document)
    {
        var rename = new RenameFileViewModel(document.Name);
        if (!await ShowFileRenameDialog.Handle(rename) || rename.Name == document.Name)
        {
            return;
        }

        var newPath = Path.Combine(Path.GetDirectoryName(document.FilePath)!, rename.Name + Path.GetExtension(document.FilePath));
        try
        {
            if (File.Exists(document.FilePath))
            {
                File.Move(document.FilePath, newPath);
            }
            ProjectTreePanelViewModel.RenameFile(document.FilePath, newPath);
            document.FilePath = newPath;
        }
        catch (IOException e)
        {
            await MessageInteractions.FileSaveError.Handle(e);
        }
    }
}
