using System.Collections.ObjectModel;
using BR.Master.Projects;
using EvvivioRpa.MasterConnection.MasterConnectors;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Services;
using Runner.Core.ViewModels.Contacts.Connections;
using Splat;

namespace Runner.Core.ViewModels.Contacts.Tasks;

/// <summary>
/// The master projects window: the projects of the connected master and the master tasks already
/// taken through that connection. A project picked is downloaded: one already taken gets its new
/// version; another becomes a new master task contact. The window's result is
/// <see cref="MasterProjectsFinalInfo"/>, where the tasks made or updated are marked Edited.
/// </summary>
public class MasterTasksViewModel : ViewModelBase
{
    private readonly List<IContact> _allContacts;
    private readonly IContactService? _contactService;

    public MasterTasksViewModel(MasterConnectionContactViewModel connectedContact,
                                List<MasterTaskContact> personalTasks,
                                List<IContact> allContacts)
    {
        ArgumentNullException.ThrowIfNull(connectedContact);

        ConnectedContact = connectedContact;
        _allContacts = allContacts ?? new List<IContact>();
        _contactService = Locator.Current.GetService<IContactService>();

        foreach (MasterTaskContact task in personalTasks ?? new List<MasterTaskContact>())
        {
            MasterProjectsFinalInfo.Add(new MasterProjectFinalInfo(task, false));
        }
    }

    /// <summary>The master connection the projects come from.</summary>
    public MasterConnectionContactViewModel ConnectedContact { get; }

    /// <summary>The master tasks of the connection, those made or updated here marked Edited.</summary>
    public ObservableCollection<MasterProjectFinalInfo> MasterProjectsFinalInfo { get; } = new();

    /// <summary>The projects of the connected master.</summary>
    public async Task<IReadOnlyList<MasterProject>> GetMasterProjectsAsync()
        => await Connector().MasterApi.GetProjectsAsync();

    /// <summary>
    /// Downloads the current version of a project of the master and takes it (see
    /// <see cref="AddMasterProjectAsync(MasterTaskInfo)"/>); a project with no version is taken without a file.
    /// </summary>
    public async Task<MasterTaskContact> AddMasterProjectAsync(MasterProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        byte[]? archive = null;
        if (project.Version is not null)
        {
            using var stream = new MemoryStream();
            await Connector().MasterApi.DownloadVersionAsync(project.Id, null, stream);
            archive = stream.ToArray();
        }

        return await AddMasterProjectAsync(new MasterTaskInfo
        {
            ProjectId = project.Id,
            ProjectName = project.Name,
            Version = project.Version,
            Project = archive
        });
    }

    /// <summary>
    /// Takes a project of the master: updates the task already made from it (same project id)
    /// with the project file and version given, or makes a new master task contact of it.
    /// </summary>
    public async Task<MasterTaskContact> AddMasterProjectAsync(MasterTaskInfo masterTaskInfo)
    {
        ArgumentNullException.ThrowIfNull(masterTaskInfo);
        IContactService contactService = _contactService
            ?? throw new InvalidOperationException($"No {nameof(IContactService)} is registered.");

        masterTaskInfo.MasterConnectionContactGuid = ConnectedContact.ContactGuid;
        if (masterTaskInfo.MasterConnectionGuid == Guid.Empty)
        {
            masterTaskInfo.MasterConnectionGuid = ConnectedContact.ContactGuid;
        }

        if (string.IsNullOrEmpty(masterTaskInfo.MasterConnectionName))
        {
            masterTaskInfo.MasterConnectionName = ConnectedContact.DisplayName;
        }

        MasterProjectFinalInfo? existing = MasterProjectsFinalInfo
            .FirstOrDefault(x => x.MasterTaskContact.StoredMasterProjectId == masterTaskInfo.ProjectId);

        if (existing is not null)
        {
            MasterTaskContact task = existing.MasterTaskContact;
            if (masterTaskInfo.Project is { Length: > 0 } project)
            {
                ITaskContact updated = await contactService.UpdateTaskContactProjectAndVersionAsync(task, project, masterTaskInfo.Version);
                task = updated as MasterTaskContact ?? task;
            }

            task.Version = masterTaskInfo.Version ?? task.Version;
            task.DownloadDateTime = DateTime.Now;
            task.StoredMasterConnectionName = masterTaskInfo.MasterConnectionName;
            task.StoredMasterProjectName = masterTaskInfo.ProjectName;
            task.MasterConnectionGuid = masterTaskInfo.MasterConnectionGuid;

            existing.MasterTaskContact = task;
            existing.Edited = true;
            return task;
        }

        MasterTaskContact contact = await contactService.AddNewMasterTaskContactAsync(masterTaskInfo, _allContacts, masterTaskInfo.ProjectName);
        _allContacts.Add(contact);
        MasterProjectsFinalInfo.Add(new MasterProjectFinalInfo(contact, true));
        return contact;
    }

    private static MasterConnector Connector()
        => Locator.Current.GetService<IRunnerConnectionsService>()?.MasterConnector is { MasterVersion: not null } connector
            ? connector
            : throw new InvalidOperationException(Localization.Resources.MainWindowViewModel_NoConnectionToEvvivioMaster);
}
