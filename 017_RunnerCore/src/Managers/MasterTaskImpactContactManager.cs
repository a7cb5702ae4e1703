using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Statuses;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Logging;

namespace Runner.Core.Managers;

/// <summary>
/// Keeps the task impact contacts in step with their master connections: whether their master is
/// in the list and connected, and announces each change of a task's status in its chat. It works
/// on the lists of the <see cref="Services.ContactSearchingService.ContactSearchingService"/>.
/// </summary>
public class MasterTaskImpactContactManager
{
    private readonly Services.ContactSearchingService.ContactSearchingService _contactSearchingService;
    private readonly MessagesManager _messagesManager;
    private readonly Dictionary<Guid, MasterTaskImpactContact> _followedContacts = new();
    private readonly object _sync = new();
    private ReactiveCommand<Unit, Unit>? _hideMasterTaskImpactContactsCommand;

    public MasterTaskImpactContactManager(Services.ContactSearchingService.ContactSearchingService contactSearchingService,
                                          MessagesManager messagesManager)
    {
        _contactSearchingService = contactSearchingService;
        _messagesManager = messagesManager;
    }

    /// <summary>Takes the window's command that removes the impact contacts a new master connection does not keep.</summary>
    public void SetCommands(ReactiveCommand<Unit, Unit> hideMasterTaskImpactContactsCommand)
    {
        _hideMasterTaskImpactContactsCommand = hideMasterTaskImpactContactsCommand;
    }

    /// <summary>
    /// Marks each impact contact with whether its master connection is in the list
    /// (<see cref="MasterTaskImpactContact.MasterIsFound"/>) and connected, and follows the
    /// status of the impact contacts now in the list.
    /// </summary>
    public void UpdateMasterTaskImpactContacts()
    {
        List<MasterConnectionContactViewModel> connections =
            _contactSearchingService.GetAllContacts<MasterConnectionContactViewModel>().ToList();
        List<MasterTaskImpactContactViewModel> impacts =
            _contactSearchingService.GetAllContacts<MasterTaskImpactContactViewModel>().ToList();

        foreach (MasterTaskImpactContactViewModel impact in impacts)
        {
            MasterConnectionContactViewModel? connection =
                connections.FirstOrDefault(x => x.ContactGuid == impact.Contact.MasterConnectionGuid);
            impact.Contact.MasterIsFound = connection is not null;
            bool connected = connection is { CanDisconnect: true };
            RxApp.MainThreadScheduler.Schedule(() => impact.IsMasterConnected = connected);
        }

        FollowStatuses(impacts.Select(x => x.Contact).ToList());
    }

    /// <summary>Runs the window's command that removes the impact contacts not kept; ends when it has run.</summary>
    public async Task HideMasterTaskImpactContactsAsync()
    {
        if (_hideMasterTaskImpactContactsCommand is not { } command)
        {
            return;
        }

        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        RxApp.MainThreadScheduler.Schedule(() =>
            command.Execute().Subscribe(_ => { }, error => done.TrySetException(error), () => done.TrySetResult()));
        await done.Task.ConfigureAwait(false);
    }

    /// <summary>Subscribes to the status of contacts new in the list and drops those gone from it.</summary>
    private void FollowStatuses(List<MasterTaskImpactContact> contacts)
    {
        lock (_sync)
        {
            foreach (Guid gone in _followedContacts.Keys.Where(key => contacts.All(x => x.Guid != key)).ToList())
            {
                _followedContacts[gone].PropertyChanged -= OnImpactPropertyChanged;
                _followedContacts.Remove(gone);
            }

            foreach (MasterTaskImpactContact contact in contacts.Where(x => !_followedContacts.ContainsKey(x.Guid)))
            {
                contact.PropertyChanged += OnImpactPropertyChanged;
                _followedContacts[contact.Guid] = contact;
            }
        }
    }

    /// <summary>Tells the task's chat its new status, unless the change was marked not to be told.</summary>
    private async void OnImpactPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not MasterTaskImpactContact contact
            || e.PropertyName != nameof(MasterTaskImpactContact.MasterTaskImpactStatus))
        {
            return;
        }

        if (contact.NotNotifyAboutStatusShanges)
        {
            contact.NotNotifyAboutStatusShanges = false;
            return;
        }

        try
        {
            await _messagesManager.MakeAndSendContactMessage(DescribeStatus(contact), contact.Guid);
        }
        catch (Exception exception)
        {
            RunnerLogger.Error(exception.Message);
        }
    }

    private static string DescribeStatus(MasterTaskImpactContact contact)
    {
        string name = contact.DisplayStyle.DisplayName;
        return contact.MasterTaskImpactStatus switch
        {
            MasterTaskImpactStatus.Available => $"The task \"{name}\" is available on the master.",
            MasterTaskImpactStatus.Waiting => $"The task \"{name}\" waits in the master's queue.",
            MasterTaskImpactStatus.Working => $"The task \"{name}\" is running on the master.",
            MasterTaskImpactStatus.TaskFinished => $"The task \"{name}\" has finished on the master.",
            MasterTaskImpactStatus.Removed => $"The master no longer lists the task \"{name}\".",
            _ => contact.MasterTaskImpactStatus.ToString()
        };
    }
}
