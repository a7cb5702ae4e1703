using System.Reactive;
using System.Reactive.Linq;
using BR.IO.Compression;
using BR.Logic;
using BR.Logic.Savers;
using BR.Master.Projects;
using ReactiveUI;
using Studio.Interactions;
using Studio.MasterServer;
using Studio.Settings;
using UI.Core;

namespace Studio.ViewModels.Master;

/// <summary>
/// The upload of the open project to the master, in routed pages: with the project not linked
/// to a master project, the window's own page offers to create one or select an existing one;
/// once linked, the upload page. The link is kept in the project file (<see cref="BR.Logic.Project.Master"/>).
/// </summary>
public class MasterProjectSetupViewModel : ViewModelBase, IScreen
{
    public MasterProjectSetupViewModel(UserConnection master, string projectFilePath, UploadMasterFormatArchive archiveFormat)
    {
        Master = master;
        ProjectFilePath = projectFilePath;
        ArchiveFormat = archiveFormat;
        CreateProject = ReactiveCommand.CreateFromObservable(
            () => Router.Navigate.Execute(new MasterProjectCreatingViewModel(this)).Select(_ => Unit.Default));
        SelectProject = ReactiveCommand.CreateFromObservable(
            () => Router.Navigate.Execute(new MasterProjectSelectViewModel(this)).Select(_ => Unit.Default));
        Load = ReactiveCommand.CreateFromTask(LoadAsync);
        Load.ThrownExceptions.SelectMany(e => MessageInteractions.MasterProjectGetInfoError.Handle(e)).Subscribe();
    }

    public RoutingState Router { get; } = new();

    public UserConnection Master { get; }

    public string ProjectFilePath { get; }

    public UploadMasterFormatArchive ArchiveFormat { get; }

    /// <summary>The open project, as its file holds it.</summary>
    public BR.Logic.Project Project => ReadProject();

    public ReactiveCommand<Unit, Unit> CreateProject { get; }

    public ReactiveCommand<Unit, Unit> SelectProject { get; }

    /// <summary>
    /// Signs in at the master the settings name, unless connected, and, when the project is
    /// linked to a master project that the master still holds, shows the upload page.
    /// </summary>
    public ReactiveCommand<Unit, Unit> Load { get; }

    /// <summary>Links the project to the master project and shows the upload page.</summary>
    public void Link(MasterProject project, string? newVersion = null)
    {
        var saver = new FileSaver(ProjectFilePath);
        var model = ReadProject();
        if (model.Master?.Id != project.Id)
        {
            model.Master = new MasterProjectLink { Id = project.Id };
            saver.SaveProject(model);
        }

        Router.NavigationStack.Clear();
        Router.NavigationStack.Add(new MasterProjectUploadViewModel(this, project, newVersion));
    }

    /// <summary>Keeps the version uploaded in the project's link.</summary>
    internal void KeepUploadedVersion(string version)
    {
        var model = ReadProject();
        model.Master!.Version = version;
        new FileSaver(ProjectFilePath).SaveProject(model);
    }

    /// <summary>Writes the project's folder, all its files, as an archive of the format of the settings.</summary>
    internal async Task<MemoryStream> ArchiveAsync()
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(ProjectFilePath))!;
        var archive = new MemoryStream();
        await using (var writer = new ArchiveWriterFactory().Create(ArchiveFormat switch
                     {
                         UploadMasterFormatArchive.Zip => BR.IO.Compression.ArchiveFormat.Zip,
                         _ => throw new ArgumentOutOfRangeException(nameof(ArchiveFormat))
                     }, archive))
        {
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                await writer.WriteEntryAsync(file, Path.GetRelativePath(folder, file));
            }
        }

        archive.Position = 0;
        return archive;
    }

    private async Task LoadAsync()
    {
        if (!await Master.ConnectFromSettingAsync() || ReadProject().Master is not { } link)
        {
            return;
        }

        if ((await Master.GetProjectsAsync()).FirstOrDefault(p => p.Id == link.Id) is { } project)
        {
            Router.NavigationStack.Add(new MasterProjectUploadViewModel(this, project, null));
        }
    }

    private BR.Logic.Project ReadProject()
    {
        Exception? error = null;
        return new FileSaver(ProjectFilePath).ReadProject(ref error) ?? throw error!;
    }
}
