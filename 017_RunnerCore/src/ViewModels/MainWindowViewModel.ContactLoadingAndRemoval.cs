/*
 * Loads custom and recent contacts into the main window's contact list, sends edits to the handler
 * for each contact type, and removes contacts after the user confirms. Loading builds a view model
 * and a ChatViewModel for each contact inside one _contactList.Edit batch. Recent contacts also
 * get an unread-message binding, and custom and impact contacts also get chat and history message
 * receivers. Removal picks a handler by view model type and then uses RemoveAnyContactAsync. That
 * method clears history, deletes the stored contact, drops it from _contactList and
 * _chatViewModels, and then chooses the next selected contact from the selection history or from
 * the contact that sat above the removed one.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Runner.ActivitiesCommunication;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Converters;
using Runner.Core.Localization;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.RobotLaunch;
using Runner.Core.Services;
using Runner.Core.Settings;
using Runner.Core.Statuses;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;
using Splat;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    /// <summary>
    /// Picks the edit handler from the view model's runtime type. Only local task, master task,
    /// master connection and master task impact contacts can be edited.
    /// </summary>
    private async Task EditContactAsync(
        ContactViewModel viewModel)
    {
        // A contact with an empty or null display name is skipped silently, with no error message.
        if (string.IsNullOrEmpty(viewModel.DisplayName)) return;

        switch (viewModel)
        {
            case LocalTaskContactViewModel localTaskContactViewModel:
                await EditLocalTaskContactAsync(localTaskContactViewModel);
                break;

            case MasterTaskContactViewModel masterTaskContactViewModel:
                await EditMasterTaskContactAsync(masterTaskContactViewModel);
                break;

            case MasterConnectionContactViewModel masterConnectionContactViewModel:
                await EditMasterConnectionContactAsync(masterConnectionContactViewModel);
                break;

            case MasterTaskImpactContactViewModel masterTaskImpactContactViewModel:
                await EditMasterTaskImpactContactAsync(masterTaskImpactContactViewModel);
                break;

            default:
                // Any other view model type, for example a custom contact, leads to an error
                // message that gives the not-editable reason. The contact is left unchanged.
                await _messagesManager.MakeAndSendErrorMessage(string.Format(Resources.MainWindowViewModel_ContactEditingError, Resources.MainWindowViewModel_ContactNotEditable));
                break;
        }
    }

    /// <summary>
    /// Turns off AutoConnect on every master connection contact except the one whose Guid is
    /// exceptId, and saves each one. The excepted contact's own flag is not touched here.
    /// </summary>
    private async Task CancelAutoConnectForAllMasterContact(Guid exceptId)
    {
        // The query is turned into a list first, so the awaited saves in the loop don't enumerate
        // a live query over the contacts.
        var relevantConnections = _contactSearchingService
            .GetAllContacts<MasterConnectionContactViewModel>()
            .Where(x => x.Contact.Guid != exceptId)
            .ToList();

        foreach (var relevantConnection in relevantConnections)
        {
            relevantConnection.Contact.AutoConnect = false;
            await ContactService.SaveContactAsync(relevantConnection.Contact);
        }
    }

    /// <summary>
    /// Copies the edited style, icon letters, history flag and project filename onto the existing
    /// contact, then rechecks that its settings file loads. Returns the same view model instance it
    /// was given, not a new one.
    /// </summary>
    private async Task<TaskContactViewModel> UpdateTaskContactAsync(
        TaskContactViewModel taskContactViewModel,
        TaskContactBase editedContact)
    {
        taskContactViewModel.DisplayStyle.IconLetters = editedContact.DisplayStyle.IconLetters;
        taskContactViewModel.Contact.DisplayStyle = editedContact.DisplayStyle;
        // Paths is rebuilt after the new DisplayStyle is assigned and before
        // ContactSettingsFilename is read below.
        taskContactViewModel.Contact.BuildPaths();

        taskContactViewModel.ContactIcon = IconHelper.GetIcon(editedContact.DisplayStyle);
        taskContactViewModel.Contact.WriteRobotStepsToHistory = editedContact.WriteRobotStepsToHistory;
        taskContactViewModel.Contact.ProjectFilename = editedContact.ProjectFilename;

        // If Paths or its settings filename is null, the contact's status stays as it was and
        // history is not reloaded.
        if (taskContactViewModel.Contact.Paths?.ContactSettingsFilename is not null)
        {
            var settingsPath = taskContactViewModel.Contact.Paths.ContactSettingsFilename;
            var isContactValid = false;

            // Only local and master task view models are checked. Any other TaskContactViewModel
            // subtype keeps isContactValid false and is marked inactive.
            switch (taskContactViewModel)
            {
                case LocalTaskContactViewModel:
                    isContactValid = await ContactService.CheckLocalTaskContactLoadingAsync(settingsPath);
                    break;

                case MasterTaskContactViewModel:
                    isContactValid = await ContactService.CheckMasterTaskContactLoadingAsync(settingsPath);
                    break;
            }

            if (isContactValid)
            {
                taskContactViewModel.Contact.SetReadyStatus();
                // A contact that loads correctly reloads the chat history and launches. An invalid
                // one skips the reload.
                await LoadChatHistoryAndLaunchesAsync();
            }
            else
            {
                taskContactViewModel.Contact.SetInactiveStatus();
            }
        }

        return taskContactViewModel;
    }

    private async Task LoadCustomContactsAsync()
    {
        // If the custom contacts folder cannot be created or found, no custom contacts are loaded.
        if (!ContactService.TryCreateCustomContactsFolder())
        {
            return;
        }

        var allCustomContacts = await ContactService.LoadAllCustomContactsAsync();
        var customContactsInitData = await ContactService.GetCustomContactsDataAsync();

        _contactList.Edit(listUpdater =>
        {
            foreach (var customContact in allCustomContacts)
            {
                // A custom contact whose Guid has no init data entry is skipped. If several
                // entries share a Guid, the first one is used.
                if (customContactsInitData.FirstOrDefault(x => x.Guid == customContact.Guid) is not { } customContactInitData)
                {
                    continue;
                }

                var contactViewModel = new CustomContactViewModel(customContact,
                    customContactInitData,
                    MessageBus.Current);

                contactViewModel.SetCommands(RemoveContactReactiveCommand,
                    EditContactReactiveCommand,
                    ClearChatHistoryReactiveCommand,
                    OpenHistoryFolderReactiveCommand);

                // The chat is appended to _chatViewModels while the contact is appended to the
                // list. Chats are later found by ContactGuid, not by index.
                var chatViewModel = new ChatViewModel(contactViewModel.Contact.Guid, LoadPartialHistoryReactiveCommand);

                _chatViewModels.Add(chatViewModel);
                listUpdater.Add(contactViewModel);

                var chatMessageReceiver = new ChatMessageReceiver(chatViewModel, MessageReceiverContactType.CustomContact);

                var historyMessageReceiver = new HistoryMessageReceiver(contactViewModel.Contact,
                    MessageReceiverContactType.CustomContact);

                // Two receivers are registered for each custom contact: one that feeds the chat
                // view and one that writes to the contact's history.
                IReadOnlyList<IMessageReceiver> receivers = new List<IMessageReceiver>
                {
                    chatMessageReceiver,
                    historyMessageReceiver
                };

                _messagesManager.SubscribeCustomContactToEvents(chatViewModel, contactViewModel.Contact);
                // Wait blocks because the Edit callback is synchronous, so the batch stays open
                // until the receivers are added.
                _messagesManager.MessagesSender.AddNewRecievers(receivers).Wait();
            }
        });
    }

    /// <summary>
    /// Looks up the impact's connected master connection, gets the connections service from the
    /// Splat locator, asks the master for its task list, and matches the task by IdInMaster. A
    /// match updates TaskNameOnMaster and saves the contact.
    /// </summary>
    private async Task UpdateMasterTaskImpactContactInformationAsync(MasterTaskImpactContactViewModel masterTaskImpactContactViewModel)
    {
        // The task name is only refreshed when this impact's own master connection is shown and
        // Connected. Each early return below leaves the stored name unchanged.
        var masterConnection = Contacts
            .FirstOrDefault(x => x is MasterConnectionContactViewModel masterConnectionContactViewModel &&
                                 masterConnectionContactViewModel.ContactGuid == masterTaskImpactContactViewModel.Contact.MasterConnectionGuid &&
                                 masterConnectionContactViewModel.ConnectionStatus == ConnectionStatus.Connected);

        if (masterConnection is null)
        {
            return;
        }

        var connection = Locator.Current.GetService<IRunnerConnectionsService>();

        if (connection is null || connection.MasterConnector is null)
        {
            return;
        }

        // Masters that report an API version lower than RemoteTask are skipped.
        if (connection.MasterConnector.MasterVersion < MasterApiVersions.ApiVersions.RemoteTask)
        {
            return;
        }

        BR.Master.Tasks.GetTaskListResponse[] taskListResponse;

        try
        {
            taskListResponse = await connection.MasterConnector.MasterApi.GetTaskList();
        }
        catch
        {
            // Any exception from GetTaskList is swallowed, so a failed request leaves the stored
            // name as it is.
            return;
        }

        var task = taskListResponse.FirstOrDefault(x => x.Id == masterTaskImpactContactViewModel.Contact.IdInMaster);
        if (task is null)
        {
            return;
        }

        // A null task name is stored as an empty string before the contact is saved.
        masterTaskImpactContactViewModel.Contact.TaskNameOnMaster = task.Name ?? string.Empty;
        await ContactService.UpdateMasterTaskImpactContactAsync(masterTaskImpactContactViewModel.Contact);
    }

    /// <summary>
    /// Loads the saved recent contacts and inserts connection contacts first, then task contacts,
    /// then impact contacts. Each insert position comes from GetContactInsertIndex on the list as
    /// it stands at that moment.
    /// </summary>
    private async Task LoadRecentContactsAsync()
    {
        var contacts = await ContactService.LoadRecentContactsAsync();
        // The three lists are filtered by interface, so a contact that implements more than one of
        // these interfaces would be handled once in each loop.
        var taskContacts = contacts.Where(x => x is ITaskContact).Cast<ITaskContact>().ToList();
        var connectionContacts = contacts.Where(x => x is IConnectionContact).Cast<IConnectionContact>().ToList();
        var impactContacts = contacts.Where(x => x is IImpactContact).Cast<IImpactContact>().ToList();

        _contactList.Edit(edit =>
        {
            #region Connection contacts loading

            foreach (var connectionContact in connectionContacts)
            {
                // Only MasterConnectionContact instances get a view model. Other connection
                // contact types are skipped.
                if (connectionContact is MasterConnectionContact masterConnectionContact)
                {
                    var vm = new MasterConnectionContactViewModel(masterConnectionContact);
                    vm.SetCommands(RemoveContactReactiveCommand, EditContactReactiveCommand, ClearChatHistoryReactiveCommand, OpenHistoryFolderReactiveCommand);
                    // The index is worked out once and used for both the chat list and the contact
                    // list, so the chat is inserted at the same position as its contact.
                    var contactInsertIndex = GetContactInsertIndex(vm);
                    var chatViewModel = new ChatViewModel(connectionContact.Guid, LoadPartialHistoryReactiveCommand);
                    _chatViewModels.Insert(contactInsertIndex, chatViewModel);

                    _unreadMessageService.SetBind(vm, chatViewModel);

                    edit.Insert(contactInsertIndex, vm);
                }
            }

            #endregion

            #region Task contacts loading

            foreach (var taskContact in taskContacts)
            {
                // Tasks still in New status keep it. For every other task, the status comes from
                // the last launch recorded in its launches folder, read synchronously through
                // Result.
                if (taskContact.Status != TaskStatus.New)
                {
                    var lastStatus = RobotLaunchService
                        .GetLastContactStatusAsync(((taskContact.Paths as TaskContactPaths)!).LaunchesFolder)
                        .Result;

                    // Ready, Canceled and Complete are copied as they are. Any other last status,
                    // including one read for a task with no recognised outcome, becomes Failed.
                    switch (lastStatus)
                    {
                        case TaskStatus.Ready:
                            taskContact.SetReadyStatus();
                            break;
                        case TaskStatus.Canceled:
                            taskContact.SetCanceledStatus();
                            break;
                        case TaskStatus.Complete:
                            taskContact.SetCompleteStatus();
                            break;
                        default:
                            taskContact.SetFailedStatus();
                            break;
                    }
                }

                // Any task contact that is not a LocalTaskContact is cast to MasterTaskContact.
                TaskContactViewModel vm = taskContact is LocalTaskContact local
                    ? new LocalTaskContactViewModel(local)
                    : new MasterTaskContactViewModel((MasterTaskContact)taskContact);

                vm.ContactIcon = IconHelper.GetIcon(taskContact.DisplayStyle);
                // Task contacts get one more command than other contacts, for moving a contact by
                // priority.
                vm.SetCommands(RemoveContactReactiveCommand,
                    EditContactReactiveCommand,
                    ClearChatHistoryReactiveCommand,
                    OpenHistoryFolderReactiveCommand,
                    MoveContactWithPriorityReactiveCommand);

                var contactInsertIndex = GetContactInsertIndex(vm);
                var chatViewModel = new ChatViewModel(taskContact.Guid, LoadPartialHistoryReactiveCommand);
                _chatViewModels.Insert(contactInsertIndex, chatViewModel);
                _unreadMessageService.SetBind(vm, chatViewModel);
                edit.Insert(contactInsertIndex, vm);
            }

            #endregion

            #region Impact contacts loading

            foreach (var impactContact in impactContacts)
            {
                // Only MasterTaskImpactContact instances are loaded. Unlike connections and tasks
                // here, each one also registers chat and history receivers of the TaskImpact type.
                if (impactContact is MasterTaskImpactContact masterTaskImpactContact)
                {
                    var vm = new MasterTaskImpactContactViewModel(masterTaskImpactContact);
                    vm.SetCommands(RemoveContactReactiveCommand, EditContactReactiveCommand, ClearChatHistoryReactiveCommand, OpenHistoryFolderReactiveCommand);
                    var contactInsertIndex = GetContactInsertIndex(vm);
                    var chatViewModel = new ChatViewModel(impactContact.Guid, LoadPartialHistoryReactiveCommand);
                    _chatViewModels.Insert(contactInsertIndex, chatViewModel);

                    _unreadMessageService.SetBind(vm, chatViewModel);

                    edit.Insert(contactInsertIndex, vm);

                    var chatMessageReceiver = new ChatMessageReceiver(chatViewModel, MessageReceiverContactType.TaskImpact);

                    var historyMessageReceiver = new HistoryMessageReceiver(masterTaskImpactContact, MessageReceiverContactType.TaskImpact);

                    IReadOnlyList<IMessageReceiver> receivers = new List<IMessageReceiver>
                    {
                        chatMessageReceiver,
                        historyMessageReceiver
                    };

                    _messagesManager.MessagesSender.AddNewRecievers(receivers).Wait();
                }
            }

            #endregion
        });
    }

    /// <summary>
    /// A runner contact uses its own SortPriority. Every other view model gets its priority from
    /// SortPriorityConverter.
    /// </summary>
    private Runner.Core.Util.SortPriority CalculateSortPriority(ContactViewModel contactViewModel)
    {
        if (contactViewModel is RunnerContactViewModel runner)
        {
            return runner.SortPriority;
        }

        return SortPriorityConverter.GetSortPriority(contactViewModel);
    }

    /// <summary>
    /// Returns false only after the confirmed removal path finishes without an exception. It
    /// returns true when the name is empty, no contact matches, the dialog is declined, or removal
    /// throws. If several contacts share the display name, the first match is removed.
    /// </summary>
    private async Task<bool> RemoveContactAsync(string contactDisplayName)
    {
        if (string.IsNullOrEmpty(contactDisplayName))
        {
            return true;
        }

        var contactToRemove = _contactList.Items.FirstOrDefault(x => x.DisplayName.Equals(contactDisplayName));
        if (contactToRemove is null)
        {
            return true;
        }

        var dialogResult = await CallContactRemovalDialog(contactToRemove);

        // Both Yes and YesToAll go ahead. YesToAll only changes what happens for connection
        // contacts, which then also remove their child impacts.
        if (dialogResult.Equals(DialogResult.Yes) || dialogResult.Equals(DialogResult.YesToAll))
        {
            try
            {
                // A view model that matches none of these cases is not removed, but the method
                // still returns false.
                switch (contactToRemove)
                {
                    case TaskContactViewModel taskContact:
                        await RemoveTaskContactAsync(taskContact);
                        break;

                    case ConnectionContactViewModel connectionContact:
                        await RemoveConnectionContactAsync(connectionContact, dialogResult);
                        break;

                    case ImpactContactViewModel impactContact:
                        await RemoveImpactContactAsync(impactContact);
                        break;

                    case CustomContactViewModel customContact:
                        await RemoveCustomContactAsync(customContact);
                        break;
                }

                return false;
            }
            catch (Exception exception)
            {
                // The exception message is shown to the user as an error chat message instead of
                // being rethrown.
                await _messagesManager.MakeAndSendErrorMessage(string.Format(Resources.MainWindow_DeleteContact_ErrorMessage, exception.Message));
                return true;
            }
        }

        return true;
    }

    /// <summary>
    /// With RemoveSelectOrderHistory on, Guids are popped from the history stack until one still
    /// matches a contact in the output list. Popped Guids with no match are dropped for good. With
    /// it off, the contact recorded as sitting above the last removed one is used. If neither finds
    /// a contact, the runner contact is returned.
    /// </summary>
    private async Task<ContactViewModel> GetContactFromHistory()
    {
        if ((await Settings.ReadSettingsAsync()).RemoveSelectOrderHistory)
        {
            while (HistoryContacts.TryPop(out var guidContact))
            {
                if (_contactListOutput.FirstOrDefault(x => x.ContactGuid == guidContact) is { } nextCotact)
                {
                    return nextCotact;
                }
            }
        }
        else
        {
            if (_contactListOutput.FirstOrDefault(x => x.ContactGuid == _upContactGuid) is { } upContact)
            {
                return upContact;
            }
        }

        return RunnerContact;
    }

    /// <summary>
    /// For YesToAll, every master task impact contact whose MasterConnectionGuid equals this
    /// connection's Guid is deleted from storage, the contact list and the chat list, and each
    /// deletion is logged. The connection itself is removed last. These child impacts do not go
    /// through ClearHistoryAsync.
    /// </summary>
    private async Task RemoveConnectionContactAsync(ConnectionContactViewModel connectionContact, Runner.Core.Util.DialogResult dialogResult)
    {
        if (dialogResult.Equals(DialogResult.YesToAll))
        {
            // Child impacts are loaded through the contact service with the current contacts
            // passed in, and then filtered by the connection's Guid.
            var filteredChilds = (await ContactService.LoadRecentMasterTaskImpactContactsAsync(Contacts.Select(x => x.Contact).ToList()))
                .Where(x => x.MasterConnectionGuid.Equals(connectionContact.ContactGuid));

            foreach (var nextFilteredChild in filteredChilds)
            {
                await ContactService.RemoveContactAsync(nextFilteredChild);
                if (_contactList.Items.FirstOrDefault(x => x.Contact.Guid.Equals(nextFilteredChild.Guid)) is { } contactToRemove)
                {
                    _contactList.Remove(contactToRemove);
                }

                if (_chatViewModels.FirstOrDefault(x => x.ContactGuid.Equals(nextFilteredChild.Guid)) is { } chatToRemove)
                {
                    _chatViewModels.Remove(chatToRemove);
                }

                RunnerLogger.Info(string.Format(Resources.MainWindowViewModel_RemoveConnectionContactAsync_Message, nextFilteredChild.DisplayStyle.DisplayName));
            }
        }

        await RemoveAnyContactAsync(connectionContact);
    }

    private async Task RemoveTaskContactAsync(TaskContactViewModel taskContact)
    {
        await RemoveAnyContactAsync(taskContact);
    }

    private async Task RemoveImpactContactAsync(ImpactContactViewModel impactContact)
    {
        await RemoveAnyContactAsync(impactContact);
    }
    /// <summary>
    /// The custom contact is unsubscribed from message manager events before it is removed.
    /// </summary>
    private async Task RemoveCustomContactAsync(CustomContactViewModel customContact)
    {
        _messagesManager.UnsubscribeFromCustomContactEvents(customContact.Contact);
        await RemoveAnyContactAsync(customContact);
    }

    /// <summary>
    /// Before removal, the Guid of the contact just above it in _contactListOutput is stored so the
    /// selection can move there. For example, removing the item at index 3 stores the Guid at index
    /// 2. At index 0, or when the contact is not found (index -1), _upContactGuid keeps its old
    /// value.
    /// </summary>
    private async Task RemoveAnyContactAsync(ContactViewModel contactToRemove)
    {
        var index = _contactListOutput.IndexOf(contactToRemove);
        if (--index >= 0)
        {
            _upContactGuid = _contactListOutput[index].ContactGuid;
        }

        // First throws InvalidOperationException when no chat matches the Guid. RemoveContactAsync
        // catches it and shows it as an error message.
        var chatToRemove = _chatViewModels.First(x => x.ContactGuid.Equals(contactToRemove.ContactGuid));
        // History is cleared while both the chat and the stored contact still exist, before the
        // contact is deleted from storage.
        await _messagesManager.ClearHistoryAsync(chatToRemove, contactToRemove.Contact);
        await ContactService.RemoveContactAsync(contactToRemove.Contact);
        _contactList.Remove(contactToRemove);
        _chatViewModels.Remove(chatToRemove);

        RunnerLogger.Info(string.Format(Resources.MainWindowViewModel_RemoveAnyContactAsync_Message, contactToRemove.ToString()));

        // A new selection is chosen only when contacts remain. Otherwise SelectedContactViewModel
        // is left as it was.
        if (_contactList.Count > 0)
        {
            SelectedContactViewModel = await GetContactFromHistory();
        }
    }
}
