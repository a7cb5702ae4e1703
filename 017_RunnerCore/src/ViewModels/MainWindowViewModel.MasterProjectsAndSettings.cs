/*
 * Handles three main-window flows that each go through a ReactiveUI interaction and wait for the
 * view's reply before changing state: applying master tasks edited in a selection dialog, showing
 * the settings dialog and saving changes, and checking a chosen project path. The master-task flow
 * either updates an existing contact view model in place or builds a new one. A new one goes into
 * `_contactList` and `_chatViewModels` at the same index, so the two lists stay aligned, and is
 * bound for unread-message tracking. A small helper shows the commands panel.
 */
using DynamicData;
using ReactiveUI;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Core.Localization;
using Runner.Core.MessageBox;
using Runner.Core.Models;
using Runner.Core.Models.Parameters;
using Runner.Core.Models.Settings;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    private async Task CreateTaskWithMasterProjectSelectionAsync()
    {
        // Refreshes the search service with the current contacts and chats first, so the
        // connected-contact lookup below sees the present state.
        CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);
        var connectedContact = CommandExecutionService.Services.ContactSearchingService.GetConnectedContact();
        if (connectedContact == null)
        {
            await ShowMessageBoxInteraction.Handle(new MessageBoxArgs
            {
                Header = Resources.MainWindowViewModel_NoActiveConnection,
                Buttons = MessageBoxButtons.Ok,
                Message = Resources.MainWindowViewModel_NoConnectionToEvvivioMaster
            });
            return;
        }

        // The dialog receives the connected contact, the existing master tasks that match the
        // selected connection, and the full contact list.
        var projectsViewModel = new MasterTasksViewModel(connectedContact,
                                                         Contacts.Select(x => x.Contact).Where(IsContactPersonalTaskWithSelectedConnection).Cast<MasterTaskContact>().ToList(),
                                                         Contacts.Select(x => x.Contact).ToList());

        var resultProjectsViewModel = await ShowMasterProjectsInteraction.Handle(projectsViewModel);
        
        // Only entries flagged as edited are applied. Unedited ones are dropped even if the dialog
        // returned them.
        var editedMasterProjectsInfo = resultProjectsViewModel.MasterProjectsFinalInfo.Where(x => x.Edited).ToList();

        foreach (var nextEditedInfo in editedMasterProjectsInfo)
        {
            // Matching is by Guid. A known Guid is updated in place, keeping its position and
            // chat. An unknown Guid becomes a new contact.
            if (Contacts.Where(x => x.Guid == nextEditedInfo.MasterTaskContact.Guid).Count() > 0)
            {
                var updatedTask = Contacts.First(x => x.Guid == nextEditedInfo.MasterTaskContact.Guid) as MasterTaskContactViewModel;

                updatedTask!.Contact.Version = nextEditedInfo.MasterTaskContact.Version;
                // Runs after Version is copied but before the remaining stored fields are set.
                updatedTask.UpdateAdditionalInfo();
                updatedTask.Contact.DownloadDateTime = nextEditedInfo.MasterTaskContact.DownloadDateTime;
                updatedTask.Contact.StoredMasterConnectionName = nextEditedInfo.MasterTaskContact.StoredMasterConnectionName;
                updatedTask.Contact.StoredMasterProjectId = nextEditedInfo.MasterTaskContact.StoredMasterProjectId;
                updatedTask.Contact.StoredMasterProjectName = nextEditedInfo.MasterTaskContact.StoredMasterProjectName;
                updatedTask.Contact.MasterConnectionGuid = nextEditedInfo.MasterTaskContact.MasterConnectionGuid;
            }
            else
            {
                var masterTaskContactViewModel = new MasterTaskContactViewModel(nextEditedInfo.MasterTaskContact) { ContactIcon = IconHelper.GetIcon(nextEditedInfo.MasterTaskContact.DisplayStyle) };

                // Without a parameter service, migration and parameter copying are skipped and
                // HasParameters keeps its initial value.
                if (_parameterService is not null)
                {
                    try
                    {
                        // Migration runs before the parameters are read from the project file. The
                        // parameters are then saved under the contact's own path.
                        await MigrateZippedProjectAsync(masterTaskContactViewModel.ProjectFilename);

                        var oldPrjParameters = await _parameterService.ReadParametrsFromProjectAsync(masterTaskContactViewModel.ProjectFilename);

                        await _parameterService.SaveParametersAsync(masterTaskContactViewModel.Paths?.ContactPath, oldPrjParameters);
                    
                        masterTaskContactViewModel.HasParameters = oldPrjParameters.HasParameters;
                    }
                    catch (Exception prepareException)
                    {
                        // The contact already exists on disk, so it is still added to the list below.
                        RunnerLogger.Error(prepareException.Message);
                    }
                }

                masterTaskContactViewModel.SetCommands(RemoveContactReactiveCommand, EditContactReactiveCommand, ClearChatHistoryReactiveCommand, OpenHistoryFolderReactiveCommand, MoveContactWithPriorityReactiveCommand);

                // One index serves both inserts. For example, index 2 puts the contact and its
                // chat at position 2 in their lists, keeping them paired.
                var insertIndex = GetContactInsertIndex(masterTaskContactViewModel);

                _contactList.Insert(insertIndex, masterTaskContactViewModel);
                var chatViewModel = new ChatViewModel(nextEditedInfo.MasterTaskContact.Guid, LoadPartialHistoryReactiveCommand);
                _chatViewModels.Insert(insertIndex, chatViewModel);
                _unreadMessageService.SetBind(masterTaskContactViewModel, chatViewModel);

                // When the new contact is the only one in the list, it becomes the selection
                // automatically.
                if (_contactList.Count == 1)
                {
                    SelectedContactViewModel = (MasterTaskContactViewModel?)_contactList.Items.FirstOrDefault();
                }
            }
        }
    }

    private async Task ShowSettingsWindowAsync()
    {
        // The license flag is worked out when the dialog opens, not updated while it is shown.
        var settingsData = new AllSettingsWindowData
        {
            SettingsModel = _settingsModel,
            DisplayedData = new()
            {
                HaveLicense = CheckLicense()
            }
        };

        var result = await ShowSettingsDialogInteraction.Handle(settingsData);

        // A null result means the dialog was dismissed, so nothing is changed or written.
        if (result is null)
            return;

        // Settings are replaced and written only when one of these five fields differs. A change
        // limited to other fields is discarded.
        if (result.SettingsModel.Language != _settingsModel!.Language ||
            result.SettingsModel.Theme != _settingsModel.Theme ||
            result.SettingsModel.ExistingProjectActionType != _settingsModel.ExistingProjectActionType ||
            result.SettingsModel.RemoveSelectOrderHistory != _settingsModel.RemoveSelectOrderHistory ||
            result.SettingsModel.MessagesPortion != _settingsModel.MessagesPortion)
        {
            _settingsModel = result.SettingsModel;
            await Settings.WriteSettingsAsync(_settingsModel);
        }
    }

    private async Task ChangeCommandsPanelVisibility()
    {
        // Always sets the panel visible rather than toggling it, then lets the view update its
        // icon.
        IsVisibleCommandsPanel = true;
        await ChangeCommandsIconInteraction.Handle(IsVisibleCommandsPanel);
    }

    /// <summary>
    /// Returns false after showing a message when the path fails a check, and true otherwise.
    /// </summary>
    private async Task<bool> FilenameValidate(string projectPath)
    {
        // Rejects null or empty paths and names that are only an extension. For example,
        // `dir/.prj` gives an empty name.
        if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(projectPath)))
        {
            var resultMessageBox = new MessageBoxArgs
            {
                Message = Resources.MainWindowViewModel_ChooseProject_NameIsEmptyMessage,
                Header = Resources.MainWindowViewModel_ChooseProject_Header,
                Buttons = MessageBoxButtons.Ok
            };

            await ShowMessageBoxInteraction.Handle(resultMessageBox);
            return false;
        }

        // Compares the path with string equality against output contacts only. `C:\A.prj` and
        // `c:\a.prj` count as different, and contacts with no file never match.
        if (_contactListOutput.FirstOrDefault(x => (x.ContactFile?.Equals(projectPath) ?? false) && x.IsOutputContact) != null)
        {
            var resultMessageBox = new MessageBoxArgs
            {
                Message = Resources.MainWindowViewModel_ChooseProject_ProjectExistsMessage,
                Header = Resources.MainWindowViewModel_ChooseProject_Header,
                Buttons = MessageBoxButtons.Ok
            };

            await ShowMessageBoxInteraction.Handle(resultMessageBox);
            return false;
        }

        return true;
    }
}
