using DynamicData;
using ReactiveUI;
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Converters;
using Runner.Core.Localization;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.UnreadMessages;
using Runner.Core.RobotLaunch;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Core.ViewModels.Messages;
using Robot.Core;
using Splat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Runner;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;
using Runner.Logging;
using Runner.Core.Statuses;
using Runner.Core.Contacts.Paths;
using System.IO.Abstractions;
using BR.IO.Compression;
using System.IO;
using System.Text;
using BR.Migrations.Core;
using Evvivio.Common.FeatureFlags;
using Evvivio.Common.Extensions;
using System.Runtime.InteropServices;
using System.Text.Json;
using TaskStatus = Runner.Core.Statuses.TaskStatus;
#pragma warning disable CS8618

namespace Runner.Core.ViewModels
{
    /// <summary>
    /// Main window view model.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
    {
        /// <summary>
        /// Возвращает предыдущее сообщение
        /// </summary>
        public void GetUpperMessage()
        {
            UpdateUpDownCache();
            
            ChatMessage = UpDownMessageHelper?.GetUpperMessage() ?? string.Empty;
        }

        /// <summary>
        /// The cache is rebuilt when it does not exist yet, or when the chat's message count no
        /// longer matches the count recorded at build time. When there is no active chat, the cache
        /// is left untouched.
        /// </summary>
        private void UpdateUpDownCache()
        {
            if (UpDownMessageHelper == null && ActiveChatViewModel?.Messages is not null)
            {
                UpdateCache();
                return;
            }
            
            if (UpDownMessageHelper != null 
                && ActiveChatViewModel?.Messages is not null 
                && UpDownMessageHelper.AllChatMessagesCount != ActiveChatViewModel.Messages.Count)
            {
                UpdateCache();
            }
            
            void UpdateCache()
            {
                // The cache holds at most 50 distinct user texts, newest first. Distinct keeps the
                // first occurrence, so an older repeated text keeps its earlier position.
                string[] data = ActiveChatViewModel.Messages
                    .Where(x =>
                        x.SenderType == MessageSenderType.User)
                    .Select(x =>
                        x.TextMessage)
                    .Distinct()
                    .TakeLast(50)
                    .Reverse()
                    .ToArray();
                UpDownMessageHelper = new ChatUserMessagesCache(data, ActiveChatViewModel.Messages.Count);
            }
        }

        /// <summary>
        /// Возвращает следующее сообщение
        /// </summary>
        public void GetDownerMessage()
        {
            // Without a cache, nothing has been browsed upward yet, so ChatMessage stays as it is.
            if (UpDownMessageHelper != null)
            {
                ChatMessage = UpDownMessageHelper.GetDownerMessage();
            }
        }

        /// <summary>
        /// Функция для загрузки сохраненных непрочитанных сообщений.
        /// </summary>
        private void LoadUnreadMessages()
        {
            // Chats with no saved entry keep their current unread count. Only the number of stored
            // ids is restored, not the ids themselves.
            List<ContactUnreadMessage> savedUnreadContact = UnreadMessageService.LoadUnreadMessagesFromFile();
            foreach (ChatViewModel chat in _chatViewModels)
            {
                ContactUnreadMessage unreadMessage = savedUnreadContact.Find(x => x.ContactGuid == chat.ContactGuid);
                if (unreadMessage != null)
                {
                    _unreadMessageService.SetUnreadCount(chat, unreadMessage.UnreadMessageIds.Count);
                }
            }
        }

        private void ChangeCurrentContact()
        {
            if (SelectedContactViewModel is CustomContactViewModel customContact)
            {
                IsSendMessageButtonEnabled = !customContact.IsExecuting;
            }
            else
            {
                IsSendMessageButtonEnabled = true;
            }
            _messagesManager.SetNewReceiversForOneType(ActiveChatViewModel, SelectedContactViewModel!.Contact);
            // The order of selection, which a removal follows back when the settings say so.
            HistoryContacts.Push(SelectedContactViewModel.ContactGuid);
        }
        
        private async Task UploadPartialHistoryAsync()
        {
            // ignore clicking, if connection processing
            if ((SelectedContactViewModel is ConnectionContactViewModel connectionContact)
                && connectionContact.ConnectionStatus is ConnectionStatus.Connecting or ConnectionStatus.Disconnecting)
            { 
                return;
            }
            
            if (SelectedContactViewModel is TaskContactViewModel taskContact
                && (taskContact.TaskStatus is TaskStatus.NoFileInMaster
                    or TaskStatus.UpdatingFromGit
                    or TaskStatus.CalculatingProject))
            {
                return;
            }
            
            await _messagesManager.UploadPartialChatHistoryAsync(SelectedContactViewModel.Contact, ActiveChatViewModel);
        }
        
        private void FilterContactsList(string searchString)
        {
            foreach (ContactViewModel contact in _contactListOutput)
            {
                contact.IsVisible = contact.DisplayName.Contains(searchString, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private async Task LoadAllContactsAsync()
        {
            // The runner contact is created first and inserted at index 0, and it is the default
            // selection. It is replaced only when a master connection has AutoConnect set, and the
            // first such contact is then selected and connected.
            await GetRunnerContact();
            await LoadRecentContactsAsync();
            await LoadCustomContactsAsync();
            SelectedContactViewModel = RunnerContact;

            MasterConnectionContactViewModel? masterContact = (MasterConnectionContactViewModel?)Contacts.FirstOrDefault(x => x is MasterConnectionContactViewModel { Contact.AutoConnect: true });

            if (masterContact != null)
            {
                SelectedContactViewModel = masterContact;
                await AutoconnectMaster(masterContact);
            }
        }
        
        private async Task AutoconnectMaster(MasterConnectionContactViewModel masterContact)
        {
            // Source and target are both the master contact, so the connect command acts on that
            // contact itself.
            var masterConnectArgs = new ConnectArgs
            {
                MessageForChat = Runner.Core.Localization.Resources.ChatMessageBuilder_Connect,
                SourceContactGuid = masterContact.ContactGuid,
                TargetContactGuid = masterContact.ContactGuid
            };
            await ExecuteChatActionCommand(masterConnectArgs);
        }
        
        private async Task GetRunnerContact()
        {
            RunnerContact runnerContact = await ContactService.GetRunnerContact();
            var runnerContactViewModel = new RunnerContactViewModel(
                contact: runnerContact,
                clearChatHistoryCommand: ClearChatHistoryReactiveCommand,
                openHistoryFolder: OpenHistoryFolderReactiveCommand)
            {
                ContactIcon = IconHelper.GetIcon(runnerContact.DisplayStyle),
            };
            _contactList.Insert(0, runnerContactViewModel);
            _chatViewModels.Insert(0, new ChatViewModel(runnerContact.Guid, LoadPartialHistoryReactiveCommand));
            _messagesManager.SetNewReceiversForOneType(_chatViewModels[0], runnerContactViewModel.Contact);
            _unreadMessageService.SetBind(runnerContactViewModel, _chatViewModels[0]);
        }
        
        private bool CheckLicense()
        {
            return Robot.HaveLocalLicense;
        }
        
        private async Task AddNewMasterConnectionContactAsync(MasterConnectionContact masterConnectionContact)
        {
            try
            {
                MasterConnectionContact contact = await ContactService.AddNewMasterConnectionContactAsync(masterConnectionContact, Contacts.Select(x => x.Contact).ToList());
                var masterConnectionViewModel = new MasterConnectionContactViewModel(contact);
                masterConnectionViewModel.SetCommands(
                    removeContactCommand: RemoveContactReactiveCommand, 
                    editContactCommand: EditContactReactiveCommand, 
                    clearChatHistory: ClearChatHistoryReactiveCommand,
                    openHistoryFolder: OpenHistoryFolderReactiveCommand);
                int insertIndex = GetContactInsertIndex(masterConnectionViewModel);

                // The same index is used for _contactList and _chatViewModels, so the two lists
                // stay position-aligned. GetRunnerContact relies on this when it reads
                // _chatViewModels[0].
                _contactList.Insert(insertIndex, masterConnectionViewModel);
                
                ChatViewModel chat = new ChatViewModel(contact.Guid, LoadPartialHistoryReactiveCommand);
                _chatViewModels.Insert(insertIndex, chat);
                
                _unreadMessageService.SetBind(masterConnectionViewModel, chat);
                

                // A new contact is auto-selected only when it is the only contact in the list.
                if (_contactList.Count == 1)
                {
                   SelectedContactViewModel = (MasterConnectionContactViewModel?) _contactList.Items.FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, and nothing is inserted when ContactService
                // throws. An exception after the insert would leave the contact and chat lists
                // partly updated.
                RunnerLogger.Error(Runner.Core.Localization.Resources.MainWindowViewModel_AddNewMasterConnectionContactAsync_ErrorMessage);
                RunnerLogger.Error(exception.Message);
            }
        }

        /// <summary>
        /// Запрос на обновление проекций активностей с Мастера
        /// </summary>
        public async Task UpdateMasterTaskImpactContactsAsync(List<MasterTaskImpactInfo>? masterTaskImpactInfoList)
        {
               if (masterTaskImpactInfoList == null)
                   return;
               
               // Snapshot taken before adding, so the contacts created in the loop below are not
               // treated as existing ones in the update pass that follows.
               var alreadyExist = Contacts.OfType<MasterTaskImpactContactViewModel>().ToList();

               var masterTasks = masterTaskImpactInfoList
                   .Where(info => !alreadyExist.Any(vm => IsImpactInfoOfContact(info, vm.Contact)))
                   .ToList();
               
               foreach (var masterTask in masterTasks)
               {
                   await AddMasterTaskImpactContactsAsync(masterTask);
               }
               
               var masterConnectedGuids = Contacts.OfType<MasterConnectionContactViewModel>()
                   .Where(x => x.ConnectionStatus == ConnectionStatus.Connected)
                   .Select(x => x.Contact.Guid)
                   .ToList();

               // Only contacts whose master connection is currently Connected are reconciled.
               // Contacts of disconnected masters keep their state, since a missing entry in the
               // list says nothing about them.
               foreach (var item in alreadyExist)
               {
                   if (!masterConnectedGuids.Contains(item.Contact.MasterConnectionGuid)) continue;

                   var masterTask = masterTaskImpactInfoList
                       .FirstOrDefault(info => IsImpactInfoOfContact(info, item.Contact));

                   if (masterTask != null)
                   {
                       await UpdateMasterTaskImpactContactViewModel(item, masterTask);
                       
                       // A task that reappears on the master after being marked Removed becomes
                       // Available again, with notification suppressed for that status change.
                       if (item.Contact.MasterTaskImpactStatus == MasterTaskImpactStatus.Removed)
                       {
                           item.Contact.MasterTaskImpactStatus = MasterTaskImpactStatus.Available;
                           item.Contact.NotNotifyAboutStatusShanges = true;
                       }
                   }
                   else
                   {
                       // A task missing from the master list is dropped outright only while it is
                       // Available, or once it is marked Removed. In any other status it is kept and
                       // marked Removed, so a second update in which the task is still absent will
                       // then remove it.
                       if (item.Contact.MasterTaskImpactStatus is MasterTaskImpactStatus.Available or MasterTaskImpactStatus.Removed)
                           await RemoveMasterTaskImpactContactsFromListAsync(item.Contact);
                       else
                           item.Contact.MasterTaskImpactStatus = MasterTaskImpactStatus.Removed;
                   }
               }
               
               // The search service gets the final contact and chat lists only after all additions
               // and removals have been made.
               CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);
        }

        private async Task AddMasterTaskImpactContactsAsync(MasterTaskImpactInfo masterTaskImpactInfo)
        {
            try
            {
                MasterTaskImpactContact contact = await ContactService.AddNewMasterTaskImpactContactAsync(
                    masterTaskImpactInfo,
                    Contacts.Select(x => x.Contact).ToList());
                var masterTaskImpactViewModel = new MasterTaskImpactContactViewModel(contact);
                masterTaskImpactViewModel.SetCommands(
                    removeContactCommand: RemoveContactReactiveCommand,
                    editContactCommand: EditContactReactiveCommand,
                    clearChatHistory: ClearChatHistoryReactiveCommand,
                    openHistoryFolder: OpenHistoryFolderReactiveCommand);
                int insertIndex = GetContactInsertIndex(masterTaskImpactViewModel);

                _contactList.Insert(insertIndex, masterTaskImpactViewModel);
                
                ChatViewModel chat = new ChatViewModel(contact.Guid, LoadPartialHistoryReactiveCommand);
                _chatViewModels.Insert(insertIndex, chat);
                
                _unreadMessageService.SetBind(masterTaskImpactViewModel, chat);
                
                if (_contactList.Count == 1)
                {
                    SelectedContactViewModel = _contactList.Items.FirstOrDefault() as MasterTaskImpactContactViewModel;
                }
            }
            catch (Exception exception)
            {
                RunnerLogger.Error(Runner.Core.Localization.Resources.MainWindowViewModel_AddMasterTaskImpactContactsAsync_ErrorMessage);
                RunnerLogger.Error(exception.Message);
            }
        }

        private async Task RemoveMasterTaskImpactContactsFromListAsync(MasterTaskImpactContact masterTaskImpactContact)
        {
            try
            {
                // The contact is found by display name, while its chat is found by Guid. First
                // throws if either one is missing, and the catch reports that as a chat error
                // message.
                ContactViewModel contactForRemove = _contactList.Items
                    .First(x => x.DisplayName.Equals(masterTaskImpactContact.DisplayStyle.DisplayName));

                _contactList.Remove(contactForRemove);

                var chatForRemove = _chatViewModels.First(x => x.ContactGuid.Equals(masterTaskImpactContact.Guid));
                
                _chatViewModels.Remove(chatForRemove);

                RunnerLogger.Info(string.Format(Runner.Core.Localization.Resources.MainWindowViewModel_ContactHidde_Message,
                    masterTaskImpactContact.DisplayStyle.DisplayName));

                IMessageReceiver chatMessageReceiver = new ChatMessageReceiver(chatForRemove, MessageReceiverContactType.TaskImpact);
                IMessageReceiver historyMessageReceiver = new HistoryMessageReceiver(masterTaskImpactContact, MessageReceiverContactType.TaskImpact);
                var removedReceivers = new List<IMessageReceiver> { chatMessageReceiver, historyMessageReceiver };

                await _messagesManager.MessagesSender.RemoveReceivers(removedReceivers);
                
                // If a task contact is selected, the selection moves back to the runner contact.
                // The selected contact is not checked to be the one removed.
                if (SelectedContactViewModel is MasterTaskImpactContactViewModel && _contactList.Count > 0)
                {
                    SelectedContactViewModel = RunnerContact;
                }
            }
            catch (Exception exception)
            {
                await _messagesManager.MakeAndSendErrorMessage(string.Format(
                    Runner.Core.Localization.Resources.MainWindowViewModel_HideContact_ErrorMessage, exception.Message));
            }
        }

        private async Task UpdateMasterTaskImpactContactViewModel(MasterTaskImpactContactViewModel contactViewModel,
            MasterTaskImpactInfo masterTaskImpactInfo)
        {
            // ignore activity name change if not Equals contact name.
            if (!contactViewModel.Contact.NameWasChangedByUser && !contactViewModel.Contact.TaskNameOnMaster.Equals(masterTaskImpactInfo.TaskName))
            {
                List<string> contactNames = Contacts
                    .Select(x => x.Contact.DisplayStyle.DisplayName).ToList();

                contactNames.Remove(contactViewModel.Contact.DisplayStyle.DisplayName);

                string newDisplayName = ContactHelper.GetDefaultUniqueDisplayName(masterTaskImpactInfo.TaskName,
                    contactNames);
                
                if (contactViewModel.Contact.DisplayStyle.DisplayName != newDisplayName)
                {
                    contactViewModel.Contact.DisplayStyle.DisplayName = newDisplayName;
                    await ContactService.UpdateMasterTaskImpactContactAsync(contactViewModel.Contact);
                    contactViewModel.UpdateDisplayName(newDisplayName);
                }
            }

            // TaskNameOnMaster is stored even when the display name is left unchanged, so the next
            // comparison is made against the latest master name.
            contactViewModel.Contact.TaskNameOnMaster = masterTaskImpactInfo.TaskName;
            await ContactService.UpdateMasterTaskImpactContactAsync(contactViewModel.Contact);
        }
        
        /// <summary>
        /// Мигрирует и проверяет проект. Может вылетать в Exception, нужно обработать.
        /// </summary>
        /// <param name="readyProjectPath">Путь к файлу проекта.</param>
        private Task MigrateProjectAsync(string readyProjectPath, MigrationSettings? settings = null)
        {
            return Locator
                .Current
                .GetRequiredService<IMigrator>()
                .LoadAndMigrate((Evvivio.Common.FilePath)readyProjectPath, settings, CancellationToken.None);
        }
        
        private async Task MigrateZippedProjectAsync(string archiveFilePath)
        {
            // A random name under the temp path gives each call its own unpack folder, so
            // concurrent or leftover runs do not mix files.
            var unpackDirectoryPath =
                _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), _fileSystem.Path.GetRandomFileName());

            try
            {
                ArchiveFormat archiveFormat;
                Encoding? zipEncoding;
                // The read stream is closed at the end of this block, before the same path is
                // reopened for writing below. Without that, the rewrite would hit a file that is
                // still open.
                await using (FileSystemStream archiveStream = _fileSystem.File.OpenRead(archiveFilePath))
                {
                    Encoding? encoding = null;
                    if (RpaFeatureManager.Default.IsEnabled(Features.UTF8ForZip))
                    {
                        encoding = System.Text.Encoding.UTF8;
                    }
                    var sourceArchive = new FileArchive(archiveStream, encoding: encoding);
                    archiveFormat = sourceArchive.Format;
                    zipEncoding = sourceArchive.ZipArchiveEncoding;

                    sourceArchive.ExtractToDirectory(unpackDirectoryPath);
                }

                // Only the first *.pixproj found anywhere under the unpacked tree is migrated. If
                // the archive holds none, the method returns and the archive is not rewritten.
                string? evvivioProjPath = _fileSystem.Directory
                    .EnumerateFiles(unpackDirectoryPath, "*.pixproj",
                        SearchOption.AllDirectories)
                    .FirstOrDefault();

                if (evvivioProjPath is null)
                {
                    return;
                }

                // WithoutBackup is passed because the original archive itself is only replaced
                // after this call succeeds.
                await MigrateProjectAsync(evvivioProjPath, MigrationSettings.WithoutBackup);

                // FileMode.Create truncates the original archive in place. This happens only after
                // migration has finished, so if migration throws, the source archive is left as it
                // was.
                await using FileSystemStream fileStream =
                    _fileSystem.File.Open(archiveFilePath, FileMode.Create);

                // The archive is rebuilt with the format and zip entry encoding read from the
                // source, so a repacked project keeps the same container type and file-name
                // encoding.
                await using var archiveWriter = new ArchiveWriterFactory()
                    .Create(archiveFormat, fileStream, zipArchiveEncoding: zipEncoding);
                // Every file under the unpack folder goes back in, keyed by its path relative to
                // that folder, so the rebuilt archive keeps the layout it had when extracted, now
                // holding the migrated files.
                foreach (string filePath in _fileSystem.Directory
                    .EnumerateFiles(unpackDirectoryPath, "*.*", SearchOption.AllDirectories))
                {
                    string relativeFilePath = _fileSystem.Path.GetRelativePath(unpackDirectoryPath, filePath);
                    await archiveWriter.WriteEntryAsync(filePath, relativeFilePath);
                }
            }
            finally
            {
                // The temporary unpack folder is removed on success, on the early return and on
                // any exception. Exceptions still propagate to the caller.
                if (_fileSystem.Directory.Exists(unpackDirectoryPath))
                {
                    _fileSystem.Directory.Delete(unpackDirectoryPath, true);
                }
            }
        }

        /// <summary>
        /// Returns the index in front of the first existing contact whose priority is less than or
        /// equal to the new one's, or the end of the list when there is none. For example, with
        /// priorities [5, 3, 1] and a new contact of priority 3, the result is 1, so the new
        /// contact goes ahead of the existing 3. This relies on the list already being ordered by
        /// descending priority.
        /// </summary>
        private int GetContactInsertIndex(ContactViewModel contactViewModel)
        {
            SortPriority contactPriority = contactViewModel.GetSortPriority();
            
            int index = _contactList.Items.Count();
            foreach (var item in _contactList.Items)
            {
                // Contacts that match none of the listed view model types are ranked as
                // IndividualTask.
                SortPriority priority = item switch
                {
                    TaskContactViewModel task => task.GetSortPriority(),
                    ConnectionContactViewModel connection => connection.GetSortPriority(),
                    RunnerContactViewModel runner => runner.GetSortPriority(),
                    CustomContactViewModel custom => custom.GetSortPriority(),
                    _ => SortPriority.IndividualTask
                };
                if (priority <= contactPriority)
                {
                    index = _contactList.Items.IndexOf(item);
                    break;
                }
            }

            return index;
        }
    }
}
