/*
 * Handles requests that a running activity sends through the activity communicator, and routes the
 * user's chat input to custom contacts, task contacts and chat commands. It also declares the
 * commands, services and bindable state of the main window. For an incoming request, the task
 * contact is set waiting and the request is posted to chat through _messagesManager. A reply then
 * goes back to the activity server, either at once or through SendDefaultMessage with the
 * request's timeout. User text typed in answer to an InputBox returns to the same server through
 * SendMessageToTaskContact.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Robot.Core;
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Builders;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Localization;
using Runner.Core.MessageBox;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.Models.ChatCommands.ActionCommands;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.Parameters;
using Runner.Core.Models.Settings;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Settings;
using Runner.Core.Statuses;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Runner.Core.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
    /// <summary>
    /// Handles one message from the activity server. Only the "MessageBox" and "InputBox" types get
    /// further handling; any other type still leaves the task contact in waiting status.
    /// </summary>
    private async void ActivityConnection_RecieveMessage(object sender, CommunicatorMessage runnerMessage)
    {
        var activityServer = ActivitiesCommunication.CommunicatorActivityServerFactory.GetServer();

        // First throws if no contact has the server's ContactTaskGuid. The source lookup uses
        // FirstOrDefault, so a missing source contact only makes isRunner false.
        var contactTask = _contactList.Items.First(x => x.ContactGuid == activityServer.ContactTaskGuid);
        var contactSrc = _contactList.Items.FirstOrDefault(x => x.ContactGuid == activityServer.ContactSourceGuid);
        // Decides whether runner-side notices, naming the task contact, are posted alongside the
        // request.
        var isRunner = contactSrc is RunnerContactViewModel;

        // Read once before any await and reused by every message and callback below, so all of
        // them carry the same launch id.
        var launchId = activityServer.LaunchId;

        (contactTask as TaskContactViewModel).Contact.SetWaitingStatus();

        // The box text is posted with isSelectFile fixed to false; only InputBox passes the
        // sender's flag.
        if (runnerMessage.TypeMessage == "MessageBox")
        {
            await _messagesManager.MakeAndSendActivityMessage("MessageBox", runnerMessage.Title, runnerMessage.Text, false, launchId);

            // With Timeout 30, the message box button is shown on both the window and the contact,
            // a timeout notice is posted, and 30 is passed to SendDefaultMessage. With 0 or a
            // negative value, CommunicatorMessage.DefaultMessage is sent straight back.
            if (runnerMessage.Timeout > 0)
            {
                IsVisibleMessageBoxButtonProperty = true;
                contactTask.IsVisibleMessageBoxButton = true;
                await _messagesManager.MakeAndSendActivityMessageBoxTimeoutMessage(runnerMessage.Timeout, launchId);

                if (isRunner)
                {
                    // For a runner source, the runner notice is posted first. The callback given
                    // to SendDefaultMessage posts the runner timeout notice with the same display
                    // name and launch id.
                    await _messagesManager.MakeAndSendActivityRunnerMessage(contactTask.DisplayName, launchId);
                    activityServer.SendDefaultMessage(runnerMessage.Timeout, async () =>
                        await _messagesManager.MakeAndSendActivityRunnerTimeoutMessage(contactTask.DisplayName, launchId));
                }
                else
                {
                    activityServer.SendDefaultMessage(runnerMessage.Timeout);
                }
            }
            else
            {
                activityServer.Send(CommunicatorMessage.DefaultMessage);
            }
        }

        // A message has one TypeMessage, so at most one of the two branches runs. The chat is
        // shown so the user can type the answer that SendMessageToTaskContact returns.
        if (runnerMessage.TypeMessage == "InputBox")
        {
            IsChatVisibleProperty = true;
            contactTask.IsChatVisible = true;
            await _messagesManager.MakeAndSendActivityMessage("InputBox", runnerMessage.Title, runnerMessage.Text, runnerMessage.IsSelectFile, launchId);

            // Unlike MessageBox, a zero timeout sends no reply here; only a post message is shown,
            // and the task waits for the user's input.
            if (runnerMessage.Timeout > 0)
            {
                await _messagesManager.MakeAndSendActivityInputBoxTimeoutMessage(runnerMessage.Timeout, launchId);

                if (isRunner)
                    activityServer.SendDefaultMessage(runnerMessage.Timeout, async () =>
                        await _messagesManager.MakeAndSendActivityRunnerTimeoutMessage(contactTask.DisplayName, launchId));
                else
                    activityServer.SendDefaultMessage(runnerMessage.Timeout);
            }
            else
            {
                await _messagesManager.MakeAndSendActivityInputBoxPostMessage(launchId);
            }

            // Here the runner notice follows the timeout handling and is posted whether or not a
            // timeout was given.
            if (isRunner)
                await _messagesManager.MakeAndSendActivityRunnerMessage(contactTask.DisplayName, launchId);
        }
    }

    /// <summary>
    /// Runs a custom contact on the user's text, with its output going both to the active chat and
    /// to the contact's history while it executes. Returns before anything changes if the contact
    /// is not a CustomContact, so IsExecuting stays as it was.
    /// </summary>
    private async Task SendMessageToCustomContact(CustomContactViewModel viewModel, string originalUserMessage)
    {
        if (viewModel.Contact is not CustomContact customContact)
            return;

        viewModel.IsExecuting = true;

        IMessageReceiver firstMessageReceiver = new ChatMessageReceiver(ActiveChatViewModel, MessageReceiverContactType.CustomExecuting);
        IMessageReceiver secondMessageReceiver = new HistoryMessageReceiver(customContact, MessageReceiverContactType.CustomExecuting);

        var receivers = new List<IMessageReceiver> { firstMessageReceiver, secondMessageReceiver };

        // Input carries the contact guid, the raw user text and the User type, with an empty
        // content list.
        var data = new CustomContactInputData
        (
            viewModel.ContactGuid,
            originalUserMessage,
            CustomContactMessageType.User
        )
        {
            AllContent = new List<CustomContactInnerContent>()
        };

        // Receivers are added and listening starts before Execute, so what the contact produces
        // while executing has somewhere to go.
        try
        {
            await _messagesManager.MessagesSender.AddNewRecievers(receivers);
            _messagesManager.StartListenCustomContact(viewModel.ContactGuid);
            await customContact.Execute(data);
            await _messagesManager.FinishListenCustomContactAsync(viewModel.ContactGuid);
        }
        catch (Exception e)
        {
            // On failure, listening is finished and an error message with the exception text is
            // posted for the contact's Guid; the finally block still runs afterwards.
            await _messagesManager.FinishListenCustomContactAsync(viewModel.ContactGuid);
            await _messagesManager.MakeAndSendCustomContactExecutingErrorMessage(Resources.MainWindowViewModel_CustomContactRuntimeErrorOccured, e.Message, customContact.Guid);
        }
        finally
        {
            // FinishListenCustomContactAsync is called again after this wait on both paths. The
            // same receivers list added above is the one removed, and only after the wait.
            await Task.Delay(200);
            await _messagesManager.FinishListenCustomContactAsync(viewModel.ContactGuid);
            await _messagesManager.MessagesSender.RemoveReceivers(receivers);

            viewModel.IsExecuting = false;
            // The send button is re-enabled only if this contact is still selected. The change is
            // scheduled on RxApp.MainThreadScheduler because the property is bound to the view.
            if (SelectedContactViewModel is CustomContactViewModel selectedViewModel && selectedViewModel == viewModel)
            {
                RxApp.MainThreadScheduler.Schedule(() => IsSendMessageButtonEnabled = true);
            }
        }
    }

    /// <summary>
    /// Answers a pending InputBox. The text goes to the activity server as an InputBox-typed
    /// message first and is then echoed as a user message in the current chat.
    /// </summary>
    private async Task SendMessageToTaskContact(string originalUserMessage)
    {
        ActivitiesCommunication.CommunicatorActivityServerFactory.GetServer()
            .Send(new CommunicatorMessage
            {
                Text = originalUserMessage,
                TypeMessage = "InputBox"
            });
        await _messagesManager.MakeAndSendUserMessage(originalUserMessage, MessageReceiverContactType.Current);
    }

    /// <summary>
    /// The search service is refreshed with the present chats and contacts before
    /// FindTargetContact, so the target is resolved against current lists. The args receive the
    /// selected contact's guid, the target's guid and Robot as the single extra object.
    /// </summary>
    private async Task ExecuteChatActionCommandFromMessage(IChatActionCommand actionCommand, string originalUserMessage)
    {
        CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels.ToList(), Contacts.ToList());
        var targetContact = CommandExecutionService.Services.ContactSearchingService.FindTargetContact(originalUserMessage, SelectedContactViewModel);

        actionCommand.CreateArgs(originalUserMessage, SelectedContactViewModel.ContactGuid, targetContact.ContactGuid, new List<object> { Robot });

        // The command-event subscription lasts until Execute, run on the thread pool, has finished.
        IDisposable subscription = SubscribeToCommandEvent(actionCommand);

        try
        {
            // The parameter check runs only when a parameter service exists and the target project
            // has parameters. Loaded parameters with an error echo the user text, post an error
            // notice and stop before the command runs; the finally block still disposes the
            // subscription.
            if (_parameterService != null)
            {
                if (_parameterService.ProjectHasParameter(targetContact.Contact.Paths?.ContactPath))
                {
                    ProjectParameters parameters = await _parameterService.LoadParametersAsync(targetContact.Contact.Paths?.ContactPath);
                    if (parameters != null && parameters.HasError)
                    {
                        await _messagesManager.MakeAndSendUserMessage(originalUserMessage, MessageReceiverContactType.Current);
                        await _messagesManager.MakeAndSendRunnerMessageToChatOnly(ChatMessageBuilder.ParameterHasError());
                        return;
                    }
                }
            }

            // CanRunCommand gates execution; when it returns false, the method ends with nothing
            // posted.
            if (await CommandExecutionService.CanRunCommand(actionCommand))
            {
                // Execution runs on the thread pool so the UI thread is not blocked; it is awaited,
                // so its events are seen and its exceptions come back to this method.
                await Task.Run(() => actionCommand.Execute(CommandExecutionService));
            }
        }
        finally
        {
            subscription?.Dispose();
        }
    }

    /// <summary>
    /// Talking commands get the current language and no extra objects. Unlike action commands, they
    /// are awaited directly rather than through Task.Run.
    /// </summary>
    private async Task ExecuteChatTalkingCommandFormMessage(IChatTalkingCommand talkingCommand, string originalUserMessage)
    {
        talkingCommand.CreateArgs(originalUserMessage, _settingsModel.Language, new List<object>());

        if (await CommandExecutionService.CanRunCommand(talkingCommand))
        {
            await talkingCommand.Execute(CommandExecutionService);
        }
    }

    /// <summary>
    /// The chosen path is sent through SendMessageToChatAsync like typed text. Unit.Default is the
    /// result SetSelectedFilePathCommand expects.
    /// </summary>
    private async Task<Unit> SetSelectedFilePathImpl(string pathFile)
    {
        await SendMessageToChatAsync(pathFile);
        return Unit.Default;
    }

    /// <summary>
    /// Each LoadTasksCommand gets default args built for the first connection contact that can load
    /// tasks, else for the runner contact. The last such command sets
    /// DefaultLoadTasksFromAnyAvailableMasterArgs, which becomes null if its args are not
    /// LoadTasksArgs.
    /// </summary>
    private void RefreshDefualtLoadingTasksArgs()
    {
        foreach (var command in CommandExecutionService.AllCommands)
        {
            if (command is LoadTasksCommand loadTasksCommand)
            {
                var contact = Contacts.FirstOrDefault(x => x is ConnectionContactViewModel { CanLoadTasks: true }) ??
                              RunnerContact;
                loadTasksCommand.CreateDefaultArgs(contact.Contact, new List<object>());
                DefaultLoadTasksFromAnyAvailableMasterArgs = loadTasksCommand.CommandArgs as LoadTasksArgs;
            }
        }
    }

    /// <summary>
    /// Read-only view of _contactListOutput.
    /// </summary>
    public ReadOnlyObservableCollection<ContactViewModel> Contacts => _contactListOutput;

    /// <summary>
    /// First throws when Contacts holds no RunnerContactViewModel.
    /// </summary>
    public ContactViewModel RunnerContact => 
        Contacts.First(x => x is RunnerContactViewModel);

    public ReactiveCommand<Unit, Unit> AddLocalProjectReactiveCommand { get; }
    public ReactiveCommand<string, Unit> DragDropLocalProjectReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> AddEvvivioMasterConnectionReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenEvvivioMasterProjectsWindowReactiveCommand { get; }
    /// <summary>
    /// Command properties with a private setter can be assigned anywhere inside this class; the
    /// get-only ones only during construction.
    /// </summary>
    public ReactiveCommand<IChatCommandArgs, Unit> StartTaskReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> StopTaskReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> StartTaskImpactReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> StopTaskImpactReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> ConnectReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> DisconnectReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> LoadTasksReactiveCommand { get; private set; }
    public ReactiveCommand<IChatCommandArgs, Unit> LoadTasksFromAnyAvailableMasterReactiveCommand { get; private set; }
    public ReactiveCommand<string, Unit> SendMessageToChatReactiveCommand { get; }
    public ReactiveCommand<ContactViewModel, Unit> EditContactReactiveCommand { get; }
    public ReactiveCommand<TaskContactViewModel, Unit> MoveContactWithPriorityReactiveCommand { get; }
    public ReactiveCommand<string, bool> RemoveContactReactiveCommand { get; }
    public ReactiveCommand<string, Unit> ClearChatHistoryReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenHistoryFolderReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenSettingsReactiveCommand { get; }

    public ReactiveCommand<Unit, Unit> LoadPartialHistoryReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> LoadAllContactsReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowCommandsPanelReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> HideCommandsPanelReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> MessageBoxReactiveCommand { get; }
    public ReactiveCommand<string, Unit> SetSelectedFilePathCommand { get; }
    public ReactiveCommand<Unit, Unit> HideMasterTaskImpactContactsReactiveCommand { get; }
    private ReactiveCommand<List<MasterTaskImpactInfo>, Unit> UpdateMasterTaskImpactContactsReactiveCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearSearchCommand { get; }

    public IContactService ContactService { get; }
    public IRobotLaunchService RobotLaunchService { get; }
    public ISettings Settings { get; }
    public IRobotExtended Robot { get; }
    public ICommandExecutionService CommandExecutionService { get; }

    [Reactive]
    public partial string ContactsSearchString { get; set; }

    [Reactive]
    public partial ContactViewModel SelectedContactViewModel { get; private set; }

    /// <summary>
    /// Default() holds default(ChatViewModel), null, until the helper is replaced by one built from
    /// an observable, so ActiveChatViewModel can be null before that.
    /// </summary>
    private ObservableAsPropertyHelper<ChatViewModel> _activeChatViewModel = ObservableAsPropertyHelper<ChatViewModel>.Default();

    public ChatViewModel ActiveChatViewModel => _activeChatViewModel.Value;

    [Reactive]
    public partial string ChatMessage { get; set; }

    [Reactive]
    public partial bool AreVisibleConnectionCommands { get; set; }
    [Reactive]
    public partial bool AreVisibleTaskCommands { get; set; }
    [Reactive]
    public partial bool AreVisibleTaskImpactCommands { get; set; }
    [Reactive]
    public partial bool IsVisibleCommandsPanel { get; set; }
    [Reactive]
    public partial bool IsSendMessageButtonEnabled { get; set; }

    [Reactive]
    public partial StartTaskArgs DefaultStartTaskArgs { get; set; }
    [Reactive]
    public partial StopTaskArgs DefaultStopTaskArgs { get; set; }
    [Reactive]
    public partial ConnectArgs DefaultConnectArgs { get; set; }
    [Reactive]
    public partial DisconnectArgs DefaultDisconnectArgs { get; set; }
    [Reactive]
    public partial LoadTasksArgs DefaultLoadTasksArgs { get; set; }
    [Reactive]
    public partial LoadTasksArgs DefaultLoadTasksFromAnyAvailableMasterArgs { get; set; }
    [Reactive]
    public partial StartTaskImpactArgs DefaultStartTaskImpactArgs { get; set; }
    [Reactive]
    public partial CancelTaskImpactArgs DefaultCancelTaskImpactArgs { get; set; }

    /// <summary>
    /// The writable flag set by ActivityConnection_RecieveMessage; the read-only
    /// IsVisibleMessageBoxButton below takes its value from a separate helper.
    /// </summary>
    [Reactive]
    public partial bool IsVisibleMessageBoxButtonProperty { get; set; }

    private ObservableAsPropertyHelper<bool> _isVisibleMessageBoxButton = ObservableAsPropertyHelper<bool>.Default();

    public bool IsVisibleMessageBoxButton => _isVisibleMessageBoxButton.Value;

    /// <summary>
    /// Set to true by the InputBox branch of ActivityConnection_RecieveMessage.
    /// </summary>
    [Reactive]
    public partial bool IsChatVisibleProperty { get; set; }

    private ObservableAsPropertyHelper<bool> _isChatVisible = ObservableAsPropertyHelper<bool>.Default();

    public bool IsChatVisible => _isChatVisible.Value;

    public ViewModelActivator Activator { get; } = new();

    /// <summary>
    /// Returns false for an empty chat. A local task contact returns true only when its message
    /// count exceeds AcceptableQuantitySystemMessage. For the runner contact, counts 2 and 3 decide
    /// here; other counts fall to the final rule. A running task or a working impact returns false.
    /// Otherwise, the result is false only when count is 1 and the runner has no connections.
    /// </summary>
    private bool ShouldSendResponse(int count)
    {
        if (ActiveChatViewModel.Messages.Count == 0)
            return false;

        if (SelectedContactViewModel is LocalTaskContactViewModel)
        {
            if (ActiveChatViewModel.Messages.Count > AcceptableQuantitySystemMessage)
                return true;
            return false;
        }

        if (SelectedContactViewModel is RunnerContactViewModel)
        {
            switch (count)
            {
                case 2:
                    // For example, with count 2 the runner returns true only when it has no task
                    // contacts.
                    return !RunnerContactHasTaskContacts();
                case 3:
                    // With count 3 it returns false only if both task and connection contacts
                    // exist, so tasks with no connections give true.
                    return !(RunnerContactHasTaskContacts() &&
                             RunnerContactHasConnectionContacts());
            }
        }

        if (SelectedContactViewModel is TaskContactViewModel taskContactViewModel)
        {
            if (taskContactViewModel.TaskStatus == Statuses.TaskStatus.CurrentlyRunning)
                return false;
        }

        if (SelectedContactViewModel is MasterTaskImpactContactViewModel impactContactViewModel)
        {
            if (impactContactViewModel.TaskStatus == MasterTaskImpactStatus.Working)
                return false;
        }

        return !(count == 1 && RunnerContactHasNoConnections());
    }
}
