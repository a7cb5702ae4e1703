/*
 * Handles the main window's chat-side actions: confirming contact removal, clearing history,
 * sending typed text, loading the selected contact's history, launches and parameters, building
 * default command arguments, validating dropped projects and reacting to activity connection
 * events. Typed text is routed by contact kind. Custom contacts receive it directly, and paused
 * tasks receive it as a reply to the running activity. Everything else goes to the command
 * execution service, which turns it into an action command, a talking command or a plain user
 * message. Most send paths re-enable the send button through the main thread scheduler, because
 * awaits with ConfigureAwait(false) may resume on another thread. BuildCommandsArgs fills shared
 * Default...Args properties according to the kind of contact it is given.
 */
using DynamicData;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using EvvivioRpa.MasterConnection;
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Builders;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Exceptions;
using Runner.Core.Extensions;
using Runner.Core.InterfaceOptions;
using Runner.Core.Localization;
using Runner.Core.MessageBox;
using Runner.Core.Models;
using Runner.Core.Models.ChatCommands;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.Models.ChatCommands.ActionCommands;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.Parameters;
using Runner.Core.RobotLaunch;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Services.Settings;
using Runner.Core.Statuses;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Core.ViewModels.Parameters;
using RuntimeMasterApiVersions;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Runner.Core.Localization.Resources;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.ViewModels
{
    /// <summary>
    /// View model fo the main window
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
    {
        /// <summary>
        /// Shows contact deletion dialog
        /// </summary>
        /// <param name="contact">Contact</param>
        /// <returns>Dialog result</returns>
        [SuppressMessage("SonarQube", "S2589:Boolean expressions should not be gratuitous", Justification = "<Pending>")]
        private async Task<DialogResult> CallContactRemovalDialog(ContactViewModel contact)
        {
            // Connection contacts get the dialog variant with an extra option header; every other
            // kind gets the plain dialog with a message picked by its type.
            DialogResult result;

            if (contact is ConnectionContactViewModel)
            {
                result = await CallContactRemovalDialogMessageBoxWithOption(MainWindowViewModel_RemoveConnection_Message, contact.DisplayName, contact.ContactIcon, MainWindowViewModel_RemoveMasterConnectionContact_OptionHeader);
            }
            else
            {
                // Contacts that are neither tasks nor impacts fall through to the dialog with this
                // initial value.
                string message = string.Empty;

                if (contact is TaskContactViewModel)
                {
                    message = MainWindowViewModel_RemoveTask_Message;
                }
                else if (contact is ImpactContactViewModel)
                {
                    message = MainWindowViewModel_RemoveImpact_Message;
                }

                result = await CallContactRemovalDialogMessageBox(message, contact.DisplayName, contact.ContactIcon);
            }

            return result;
        }

        /// <summary>
        /// Shows contact deletion dialog
        /// </summary>
        /// <param name="message">Order to be inserted into the interface during dialogue</param>
        /// <param name="contactDisplayName">Display name of the contact being deleted</param>
        /// <param name="image">Contact image being deleted</param>
        /// <returns>Dialog result</returns>
        private Task<DialogResult> CallContactRemovalDialogMessageBox(string message, string contactDisplayName, byte[] image)
            => RunRemoveContactInteractionAsync(message, contactDisplayName, image);

        /// <summary>
        /// Shows contact deletion dialog with option
        /// </summary>
        /// <param name="message">Message content.</param>
        /// <param name="contactDisplayName">Display name of the contact being deleted</param>
        /// <param name="image">Contact image being deleted</param>
        /// <param name="optionHeader">Option header.</param>
        /// <returns>Dialog result.</returns>
        private Task<DialogResult> CallContactRemovalDialogMessageBoxWithOption(string message, string contactDisplayName, byte[] image, string optionHeader)
            => RunRemoveContactWithOptionInteractionAsync(message, contactDisplayName, image, optionHeader);

        /// <summary>
        /// Clear the chat history for the currently interlocutor contact
        /// </summary>
        private async Task ClearChatHistoryAsync(string contactDisplayName)
        {
            // The request is broadcast to all chats, and the active chat is put into the arguments
            // only when one is open.
            var args = new DialogMessagesArgs(DialogMessagesArgsCommands.ClearDialogHistory);
            if (ActiveChatViewModel is not null)
            {
                args.ChatViewModel = ActiveChatViewModel;
            }

            await _messagesManager.MakeAndSendRunnerMessageToAllChats(ChatMessageBuilder.Plain(args));
        }

        /// <summary>
        /// Opens the history folder for the selected contact.
        /// </summary>
        private Task OpenHistoryFolder()
        {
            // Reads SelectedContactViewModel without a null check, so a contact must be selected;
            // the already completed task lets this synchronous call match the Task-returning
            // signature.
            ContactHelper.OpenFolder(SelectedContactViewModel.Contact.Paths.HistoryFolder);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Loads and assigns launches to the tasks contact
        /// </summary>
        private async Task LoadLaunchesAsync()
        {
            // Only task contacts have launches; for any other kind the method does nothing.
            if (SelectedContactViewModel is TaskContactViewModel viewModel)
            {
                var contact = viewModel.Contact;

                // The paths are cast to TaskContactPaths because the launches folder is defined
                // there; the loaded list replaces the contact's previous launches.
                var launches = await RobotLaunchService.LoadRobotLaunchesAsync(((TaskContactPaths)viewModel.Contact.Paths).LaunchesFolder);

                contact.Launches = launches;
            }
        }

        /// <summary>
        /// Execute action command from view model
        /// </summary>
        /// <param name="chatCommandArgs">Command arguments.</param>
        private async Task ExecuteChatActionCommand(IChatCommandArgs chatCommandArgs)
        {
            // Builds the command from the arguments and fills its args from the current input
            // text. It then runs the command with the arguments' own command message, or with the
            // input text when ToCommandMessage returns null.
            var chatActionCommand = CommandExecutionService.InitializeChatActionCommand(chatCommandArgs);

            chatActionCommand.CreateArgs(ChatMessage);

            await ExecuteChatActionCommandFromMessage(chatActionCommand, chatCommandArgs.ToCommandMessage() ?? ChatMessage);
        }

        /// <summary>
        /// Subscribes to user interface changed by command event
        /// </summary>
        private IDisposable SubscribeToCommandEvent(IChatActionCommand command)
        {
            // Turns the command's UserInterfaceStateChanged event into an observable; disposing
            // the returned subscription detaches the handler, so SendMessageToChatAsync keeps it
            // in a using block only while the command runs.
            return Observable.FromEventPattern<UserInterfaceOptions>(handler => command.UserInterfaceStateChanged += handler,
                handler => command.UserInterfaceStateChanged -= handler, RxApp.MainThreadScheduler)
                .Select(x => x.EventArgs)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(args =>
                {
                    // Each UI state change from the command invokes the show or hide panel
                    // command; events are observed on the main thread scheduler, whatever thread
                    // raised them.
                    _ = Observable.Return(Unit.Default).InvokeCommand(args.AreVisibleCommands
                        ? ShowCommandsPanelReactiveCommand
                        : HideCommandsPanelReactiveCommand);
                });
        }

        /// <summary>
        /// Occurs when the messages box button is clicked
        /// </summary>
        public async Task OnClickMessageBoxButtonAsync()
        {
            // The work runs on a thread-pool thread. When no server is available nothing is sent,
            // and the notification step also does nothing because it requires a non-null server.
            await Task.Run(async () =>
            {
                var activityServer = CommunicatorActivityServerFactory.GetServer();
                activityServer?.Send(CommunicatorMessage.DefaultMessage);
                await SendNotificationForRunnerContact(activityServer);
            });
        }

        /// <summary>
        /// Sends the continue message only when the server's source contact is the runner contact
        /// and its task contact exists and has a display name; the server's launch id is passed
        /// along with it.
        /// </summary>
        private async Task SendNotificationForRunnerContact(CommunicatorActivityServer? activityServer)
        {
            var isRunnerContact = _contactList.Items
                .FirstOrDefault(x => x.ContactGuid == activityServer?.ContactSourceGuid) is RunnerContactViewModel;

            var activityContact = _contactList.Items.FirstOrDefault(x => x.ContactGuid == activityServer?.ContactTaskGuid);

            if (isRunnerContact && activityServer is not null && activityContact is not null && activityContact.DisplayName is not null)
            {
                await _messagesManager.MakeAndSendActivityRunnerUserContinueMessage(activityContact.DisplayName,
                    activityServer.LaunchId);
            }
        }

        /// <summary>
        /// Send typed message to chat.
        /// </summary>
        private async Task SendMessageToChatAsync(string chatMessage)
        {
            // Blank text is dropped unless the selected contact is a paused task, where even empty
            // text goes through as a reply; for example, "   " typed to a running task returns
            // here, while the same text typed to a paused task continues.
            if (string.IsNullOrWhiteSpace(chatMessage) &&
                SelectedContactViewModel?.Contact is not ITaskContact { Status: TaskStatus.Paused })
            {
                return;
            }

            // The input box is cleared on the main thread scheduler straight away, while the
            // chatMessage parameter still holds the typed text.
            _ = Scheduler.Schedule(RxApp.MainThreadScheduler, () => ChatMessage = string.Empty);

            // Custom contacts get no command parsing; the text is added to their chat as a message
            // from the local user and handed to the contact, which re-enables the send button.
            if (SelectedContactViewModel is CustomContactViewModel customContactViewModel)
            {
                IsSendMessageButtonEnabled = false;
                await ActiveChatViewModel.AddMessage(chatMessage,
                MessageSenderViewModel.CreateSelfUser());

                await SendMessageToCustomContact(customContactViewModel, chatMessage);
                return;
            }

            // Text for a paused task is treated as a reply to the running activity. It is sent to
            // the task contact, and then the runner-contact notification goes out for the current
            // activity server.
            if (SelectedContactViewModel is TaskContactViewModel task && task.TaskStatus == TaskStatus.Paused)
            {
                await SendMessageToTaskContact(chatMessage).ConfigureAwait(false);

                // After ConfigureAwait(false) this may run off the UI thread, which is why the
                // button state is set through the main thread scheduler below.
                var activityServer = CommunicatorActivityServerFactory.GetServer();
                await SendNotificationForRunnerContact(activityServer);
                _ = Scheduler.Schedule(RxApp.MainThreadScheduler, () => IsSendMessageButtonEnabled = true);
                return;
            }

            // The searching service is refreshed with the current chats and contacts before each
            // lookup, so the target is resolved against the present lists.
            CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);

            // Resolves which contact the text addresses, starting from the selected contact.
            var targetContact = CommandExecutionService.Services.ContactSearchingService.FindTargetContact(chatMessage, SelectedContactViewModel);

            // Text that does not analyze as a command is sent as an ordinary user message to the
            // current contact.
            if (!CommandExecutionService.TryAnalyzeMessage(chatMessage, MessageSenderType.User, targetContact.Contact, out var analyzedCommand))
            {
                await _messagesManager.MakeAndSendUserMessage(chatMessage, MessageReceiverContactType.Current);
                _ = Scheduler.Schedule(RxApp.MainThreadScheduler, () => IsSendMessageButtonEnabled = true);

                return;
            }

            if (analyzedCommand is IChatActionCommand actionCommand)
            {
                // Action command args get the selected and target contact GUIDs and a one-item
                // list holding Robot, and UI-state events are observed only for the duration of
                // the run.
                actionCommand.CreateArgs(ChatMessage, SelectedContactViewModel.ContactGuid, targetContact.ContactGuid, new() { Robot });

                using (SubscribeToCommandEvent(actionCommand))
                {
                    await ExecuteChatActionCommandFromMessage(actionCommand, chatMessage).ConfigureAwait(false);
                    _ = Scheduler.Schedule(RxApp.MainThreadScheduler, () => IsSendMessageButtonEnabled = true);
                }
            }
            else
            {
                // An analyzed command that is neither an action nor a talking command does
                // nothing, but the send button is still re-enabled.
                if (analyzedCommand is IChatTalkingCommand talkCommand)
                {
                    await ExecuteChatTalkingCommandFormMessage(talkCommand, chatMessage);
                }

                _ = Scheduler.Schedule(RxApp.MainThreadScheduler, () => IsSendMessageButtonEnabled = true);
            }
        }

        /// <summary>
        /// Drag drop project path
        /// </summary>
        private async Task DragDropLocalProjectAsync(string projectPath)
        {
            // The checks short-circuit: an empty path skips both validators, and FilenameValidate
            // runs only after ValidatePath has accepted the path.
            bool isValid = !string.IsNullOrEmpty(projectPath) && await ValidatePath(projectPath) && await FilenameValidate(projectPath);

            if (isValid)
            {
                // A path passing both checks is added as a new local task contact.
                await AddNewLocalTaskContactAsync(projectPath);
            }
        }

        /// <summary>
        /// Loads a chat history with the first ten messages
        /// </summary>
        /// <returns></returns>
        private async Task LoadChatHistoryAndLaunchesAsync()
        {
            // Both casts are tried; a contact of neither kind skips the NotLoaded check and goes
            // straight to loading.
            var connectionContactViewModel = SelectedContactViewModel as ConnectionContactViewModel;
            var taskContactViewModel = SelectedContactViewModel as TaskContactViewModel;

            // A task or connection still marked NotLoaded gets only a loading error in its chat,
            // and nothing else is loaded.
            if (taskContactViewModel?.TaskStatus == TaskStatus.NotLoaded ||
                connectionContactViewModel?.ConnectionStatus == ConnectionStatus.NotLoaded)
            {
                await _messagesManager.MakeAndSendRunnerMessageToChatOnly(MainWindowViewModel_ContactLoadingError);

                return;
            }

            // Failures while loading history or launches are swallowed, so the license, password
            // and parameter checks below still run.
            try
            {
                await _messagesManager.LoadPartialChatHistoryAsync(SelectedContactViewModel, ActiveChatViewModel);
                await LoadLaunchesAsync();
            }
            catch
            {
                // ignored
            }

            // The license is checked only while the runner contact is selected.
            if (SelectedContactViewModel.ContactGuid.Equals(RunnerContact.ContactGuid) && !CheckLicense())
            {
                await _messagesManager.MakeAndSendRunnerMessageToChatOnly(ChatMessageBuilder.LicenseError());
            }

            // A connection whose stored password hash cannot be decrypted gets a warning in its
            // chat.
            if (connectionContactViewModel is not null && !connectionContactViewModel.Contact.PasswordHashCanDecrypted)
            {
                await _messagesManager.MakeAndSendRunnerMessageToChatOnly(MainWindowViewModel_ConnectionPasswordError);
            }

            // Parameter handling runs only when a parameter service exists and the contact's
            // project path has parameters; the path passed is null when the contact has no paths.
            if (_parameterService != null)
            {
                if (_parameterService.ProjectHasParameter(SelectedContactViewModel.Contact.Paths?.ContactPath))
                {
                    var parametersViewModel = Locator.Current.GetService<ParametersViewModel>();

                    if (parametersViewModel is not null)
                    {
                        // The parameters view model is refreshed first, then the parameters are
                        // loaded again here so their error and startup flags can be inspected.
                        await parametersViewModel.UpdateParametersAsync(SelectedContactViewModel.Contact, true);

                        ProjectParameters? paramProj = await _parameterService.LoadParametersAsync(SelectedContactViewModel.Contact.Paths?.ContactPath, null);

                        if (paramProj is not null)
                        {
                            // An error sets HasErrorParameters, which then blocks the startup
                            // window message just below. The flag is never reset here, so a value
                            // set by an earlier load blocks it too.
                            if (paramProj.HasError)
                            {
                                await _messagesManager.MakeAndSendRunnerMessageToChatOnly(ChatMessageBuilder.ParameterHasError());
                                SelectedContactViewModel.HasErrorParameters = true;
                            }
                            if (paramProj.IsStartup && !SelectedContactViewModel.HasErrorParameters)
                            {
                                await _messagesManager.MakeAndSendRunnerOpenWindowMessage();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if any contact in current list is busy
        /// </summary>
        private bool ContactAnyBusyStatus()
            => _contactListOutput?
            .Any(x => x is TaskContactViewModel {TaskStatus: TaskStatus.Running or TaskStatus.Paused }) ?? false;

        /// <summary>
        /// Builds command arguments based on the type of contact view model provided.
        /// </summary>
        /// <param name="vm">The contact view model.</param>
        public void BuildCommandsArgs(ContactViewModel vm)
        {
            // Each branch asks the registered commands of the matching kind to build default args
            // for this contact and stores the results in the shared Default...Args properties.
            // Contact kinds not listed leave those properties unchanged.
            switch (vm)
            {
                case RunnerContactViewModel:
                    RefreshDefualtLoadingTasksArgs();
                    break;

                case TaskContactViewModel:
                {
                    foreach (var command in CommandExecutionService.AllCommands)
                    {
                        if (command is StartTaskCommand startCommand)
                        {
                            startCommand.CreateDefaultArgs(vm.Contact, new() { Robot });
                            // A hard cast, so args of any other type throw InvalidCastException
                            // here; the branches below use as and store null instead.
                            DefaultStartTaskArgs = (StartTaskArgs)startCommand.CommandArgs;
                        }
                        else if (command is StopTaskCommand stopCommand)
                        {
                            stopCommand.CreateDefaultArgs(vm.Contact, new());
                            DefaultStopTaskArgs = (StopTaskArgs)stopCommand.CommandArgs;
                        }
                    }

                    break;
                }

                case ConnectionContactViewModel:
                {
                    foreach (var command in CommandExecutionService.AllCommands)
                    {
                        switch (command)
                        {
                            case ConnectCommand connectCommand:
                                connectCommand.CreateDefaultArgs(vm.Contact, new());
                                DefaultConnectArgs = connectCommand.CommandArgs as ConnectArgs;
                                break;
                            case DisconnectCommand disconnectCommand:
                                disconnectCommand.CreateDefaultArgs(vm.Contact, new());
                                DefaultDisconnectArgs = disconnectCommand.CommandArgs as DisconnectArgs;
                                break;
                            case LoadTasksCommand loadTasksCommand:
                                loadTasksCommand.CreateDefaultArgs(vm.Contact, new());
                                DefaultLoadTasksArgs = loadTasksCommand.CommandArgs as LoadTasksArgs;
                                // Both load-tasks properties start from this connection; the loop
                                // after the switch may later replace the second one with a
                                // connected master.
                                DefaultLoadTasksFromAnyAvailableMasterArgs = loadTasksCommand.CommandArgs as LoadTasksArgs;
                                break;
                        }
                    }

                    break;
                }

                case MasterTaskImpactContactViewModel:
                {
                    foreach (var command in CommandExecutionService.AllCommands)
                    {
                        if (command is StartTaskImpactCommand impactCommand)
                        {
                            impactCommand.CreateDefaultArgs(vm.Contact, new());
                            DefaultStartTaskImpactArgs = impactCommand.CommandArgs as StartTaskImpactArgs;
                        }
                        else if (command is CancelTaskImpactCommand impactStopCommand)
                        {
                            impactStopCommand.CreateDefaultArgs(vm.Contact, new());
                            DefaultCancelTaskImpactArgs = impactStopCommand.CommandArgs as CancelTaskImpactArgs;
                        }
                    }
                    break;
                }
            }

            // All connected master connection, for opening command (LoadTaskCommand) panel from task box.
            foreach (var command in CommandExecutionService.AllCommands)
            {
                // Runs for every contact kind. The first master connection whose status is
                // Connected becomes the source for DefaultLoadTasksFromAnyAvailableMasterArgs, and
                // when none is connected the property keeps its earlier value.
                if (command is LoadTasksCommand loadTasksCommand)
                {
                    var contact = _contactListOutput?
                        .FirstOrDefault(x => x is MasterConnectionContactViewModel { ConnectionStatus: ConnectionStatus.Connected });

                    if (contact is not null)
                    {
                        loadTasksCommand.CreateDefaultArgs(contact.Contact, new());
                        DefaultLoadTasksFromAnyAvailableMasterArgs = loadTasksCommand.CommandArgs as LoadTasksArgs;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the project path based on Evvivio studio compatibility and master version compatibility.
        /// </summary>
        /// <param name="projectPath">The path of the project to be validated.</param>
        private async Task<bool> ValidatePath(string projectPath)
        {
            // Both compatibility settings are read once and passed to the validator.
            var isEvvivioStudioCompatible = AppMasterCompatibilitySettings.IsEvvivioStudioCompatible;
            var runtimeMasterVersion = AppMasterCompatibilitySettings.MasterRuntimeVersion;

            try
            {
                // The validator reports each rejection through an exception type. The catch blocks
                // below map these to dialogs, and only a Yes answer to a warning still accepts the
                // project.
                await EvvivioProjectValidationsService.ValidateEvvivioProject(projectPath, isEvvivioStudioCompatible, runtimeMasterVersion);
            }
            catch (InvalidEvvivioProjectException)
            {
                // The service's flag is read and then reset to false before asking, so a later
                // validation does not find it still set.
                var isRunner16Project = EvvivioProjectValidationsService.Evvivio16StudioNotSupport;

                if (isRunner16Project)
                {
                    EvvivioProjectValidationsService.Evvivio16StudioNotSupport = false;

                    // The user's answer decides the result, and Yes accepts the project despite
                    // the warning.
                    return await ConfirmWarningAsync(Resources.Evvivio16StudioNotSupport, Resources.Evvivio16StudioNotSupport_Title);
                }

                // Without studio compatibility, the master runtime version settings key is
                // formatted into the warning text.
                if (!isEvvivioStudioCompatible)
                {
                    string message = string.Format(MainWindowViewModel_AddLocalTaskContacts_EvvivioStudio_InvalidEvvivioProjectMessage,
                        RuntimeMasterApiVersionsSettingsConstants.MasterRuntimeVersionKey);

                    return await ConfirmWarningAsync(message, MainWindowViewModel_AddLocalTaskContacts_InvalidEvvivioProjectMessageMessageTitle);
                }

                // The general invalid-project warning joins two resource lines with a newline.
                var message2 = $"{MainWindowViewModel_AddLocalTaskContacts_InvalidEvvivioProjectMessageMessage}\n{MainWindowViewModel_AddLocalTaskContacts_InvalidEvvivioProjectMessageMessage2}";

                return await ConfirmWarningAsync(message2, MainWindowViewModel_AddLocalTaskContacts_InvalidEvvivioProjectMessageMessageTitle);
            }
            catch (UserCanceledPresetProjectVersionException)
            {
                // The user cancelled, so the path is rejected without another dialog.
                return false;
            }
            catch (EvvivioProjectVersionNotCompatibleException exception)
            {
                // An incompatible version shows an OK-only message with the exception's detail and
                // rejects the path, with no choice to go on.
                var message_1 = string.Format(Resources.App_EvvivioProjectVersionNotCompatible, exception.ErrorMessage);
                var title_1 = Resources.Warning;

                await ShowMessageBoxInteraction.Handle(new MessageBoxArgs { Message = message_1, Header = title_1, Buttons = MessageBoxButtons.Ok });
                return false;
            }
            catch
            {
                // Any other exception also rejects the path, after a generic failure message.
                var message_1 = Resources.App_EvvivioProjectValidationFailed;
                var title_1 = Resources.Warning;

                await ShowMessageBoxInteraction.Handle(new MessageBoxArgs { Message = message_1, Header = title_1, Buttons = MessageBoxButtons.Ok });
                return false;
            }

            return true;
        }

        /// <summary>A warning the user accepts with Yes.</summary>
        private async Task<bool> ConfirmWarningAsync(string message, string header)
            => await ShowMessageBoxInteraction.Handle(new MessageBoxArgs { Message = message, Header = header, Buttons = MessageBoxButtons.YesNo }) == DialogResult.Yes;

        #region Activity connection events

        /// <summary>
        /// Handles the event when robot is stopped or an exception occurs.
        /// Updates the corresponding contact with the appropriate status and makes the chat and message box buttons invisible.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="isRobotStop">A boolean value indicating whether the robot is stopped or an exception occurred.</param>
        private void ActivityConnection_RobotStopOrException(object sender, bool isRobotStop)
        {
            // The contact is located by the server's task GUID, and the code expects a matching
            // task contact to exist.
            var activityServer = CommunicatorActivityServerFactory.GetServer();
            var activityContact = _contactList.Items.First(x => x.ContactGuid == activityServer.ContactTaskGuid);

            var activityContactTask = (TaskContactViewModel)activityContact;

            // True means the robot was stopped, which marks the task canceled; false means an
            // exception, which marks it failed.
            if (isRobotStop)
            {
                activityContactTask.Contact.SetCanceledStatus();
            }
            else
            {
                activityContactTask.Contact.SetFailedStatus();
            }

            // Both the window-level flags and the contact's own flags are cleared, so the chat
            // input and message box button are hidden.
            IsChatVisibleProperty = false;
            IsVisibleMessageBoxButtonProperty = false;
            activityContact.IsVisibleMessageBoxButton = false;
            activityContact.IsChatVisible = false;
        }

        /// <summary>
        /// Handles the event when a message is received by the activity.
        /// Checks if the communication with the robot has stopped.
        /// If not, sets the contact status to running if the task is paused.
        /// Sets the visibility of chat and message box buttons to false.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="runnerMessage">The runner message.</param>
        private void ActivityConnection_AnswerMessage(object sender, CommunicatorMessage runnerMessage)
        {
            var activityServer = CommunicatorActivityServerFactory.GetServer();
            var activityContact = _contactList.Items.First(x => x.ContactGuid == activityServer.ContactTaskGuid);

            // Once an answer arrives, a paused task returns to running unless the server reports
            // the robot already stopped; any other status stays as it is.
            if (!activityServer.RobotStopped)
            {
                var activityContactTask = activityContact as TaskContactViewModel;

                if (activityContactTask.TaskStatus == TaskStatus.Paused)
                {
                    activityContactTask.Contact.SetRunningStatus();
                }
            }

            // Visibility is cleared whether or not the status changed.
            IsChatVisibleProperty = false;
            IsVisibleMessageBoxButtonProperty = false;
            activityContact.IsVisibleMessageBoxButton = false;
            activityContact.IsChatVisible = false;
        }
        #endregion
    }
}
