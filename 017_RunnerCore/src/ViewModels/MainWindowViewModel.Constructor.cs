/*
 * Constructor of the main window view model, plus the interactions through which the view supplies
 * dialogs and animations. The constructor stores the injected services and reads the settings. It
 * builds the contact list bound to the UI and creates the reactive commands, most of which run
 * HandleCommandAsync with availability taken from the selected contact's flags or from master
 * connection events. It then registers subscriptions that live only while the view is active:
 * choosing the active chat, loading its history, filtering contacts and saving unread messages on
 * deactivation. Last, it creates the message, robot and master impact managers and hands them,
 * with the activity server handlers, to the command execution service.
 */
using DynamicData;
using DynamicData.Binding;
using EvvivioRpa.Nuget;
using Splat;
using System;
using Runner.Core.Services.ContactSearchingService;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Linq;
using Robot.Core;
using Runner.ActivitiesCommunication;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Settings;
using Runner.Core.ViewModels.Contacts.Connections;
using System.IO.Abstractions;
using MasterApiVersions;
using EvvivioRpa.MasterConnection;
using EvvivioRpa.Nuget;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Managers;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.MessageBox;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.Settings;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Settings;
using Runner.Core.Statuses;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;
using Splat;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.ViewModels
{
    /// <summary>
    /// Класс-модель представления главного окна.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
    {
        /// <summary>
        /// Subscriptions inside WhenActivated only start once the view activates. The services and
        /// managers at the end of this constructor are already set by then.
        /// </summary>
        public MainWindowViewModel(IContactService contactService, IHistoryService historyService, IRobotExtended robot, IRobotLaunchService robotLaunchService,
            ISettings settings, ICommandExecutionService commandExecutionService, IUnreadMessageService unreadMessageService,
            IRpaPackageManager rpaPackageManager, IFileSystem fileSystem)
        {
            RunnerLogger.Info("Runner started");

            // The environment data comes from a shared instance, not from a constructor argument.
            _environmentData = CustomContactEnvironmentData.GetInstance();
            _unreadMessageService = unreadMessageService;
            _rpaPackageManager = rpaPackageManager;
            _fileSystem = fileSystem;
            // The parameter service is resolved from the Splat locator rather than injected, so it
            // is only present if it was registered there.
            _parameterService = Locator.Current.GetService<IParameterService>();

            CommandExecutionService = commandExecutionService;
            Settings = settings;
            // Blocks the constructor until the settings have been read, so _settingsModel is set
            // before any later step of the constructor runs.
            _settingsModel = Settings.ReadSettingsAsync().Result;

            // Items added to or removed from the source list reach _contactListOutput on the UI
            // thread, whatever thread made the change. The subscription is never disposed, so the
            // binding lasts as long as the view model.
            _contactList = new SourceList<ContactViewModel>();
            _contactList.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _contactListOutput)
                .Subscribe();

            ContactService = contactService;
            RobotLaunchService = robotLaunchService;
            Robot = robot;

            // Emits ShouldSendResponse for the active chat's message count each time that count
            // changes. The clear-history and open-folder commands use it as their canExecute.
            IObservable<bool> isEmptyMessages = this.WhenAnyValue(
                x => x.ActiveChatViewModel.Messages.Count, (int count) => ShouldSendResponse(count));

            // Throttle passes a selection only after it has been stable for 500 ms. If A is picked
            // and then B 200 ms later, only B is emitted, 500 ms after it was picked. Nulls and
            // repeats are dropped. Replay(1).RefCount shares one upstream subscription and hands
            // the latest contact to each late subscriber.
            IObservable<ContactViewModel> sharedSelectedContactObservable =
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .WhereNotNull()
                    .DistinctUntilChanged()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Replay(1)
                    .RefCount();

            // Commands created with outputScheduler deliver their results on the UI thread. Those
            // without a canExecute observable are always enabled unless already running.
            AddLocalProjectReactiveCommand = ReactiveCommand.CreateFromTask(() => AddNewLocalTaskContactAsync());
            DragDropLocalProjectReactiveCommand = ReactiveCommand.CreateFromTask<string>(DragDropLocalProjectAsync);
            AddEvvivioMasterConnectionReactiveCommand = ReactiveCommand.CreateFromTask(AddNewMasterConnectionContactAsync);
            OpenEvvivioMasterProjectsWindowReactiveCommand = ReactiveCommand.CreateFromTask(CreateTaskWithMasterProjectSelectionAsync);
            OpenSettingsReactiveCommand = ReactiveCommand.CreateFromTask(ShowSettingsWindowAsync);
            ShowCommandsPanelReactiveCommand = ReactiveCommand.CreateFromTask(ChangeCommandsPanelVisibility, outputScheduler: RxApp.MainThreadScheduler);
            HideCommandsPanelReactiveCommand = ReactiveCommand.CreateFromTask(GoIconButtonsCommandInteractionAsync, outputScheduler: RxApp.MainThreadScheduler);
            // The string parameter and the isEmptyMessages gate are shared with the open-folder
            // command below, so both toggle together with the active chat's message count.
            ClearChatHistoryReactiveCommand = ReactiveCommand.CreateFromTask<string>(ClearContactHistoryReactiveCommandExecuteAsync, isEmptyMessages, RxApp.MainThreadScheduler);
            OpenHistoryFolderReactiveCommand = ReactiveCommand.CreateFromTask(OpenHistoryFolder, isEmptyMessages, RxApp.MainThreadScheduler);
            EditContactReactiveCommand = ReactiveCommand.CreateFromTask<ContactViewModel>(EditContactAsync, outputScheduler: RxApp.MainThreadScheduler);
            // Takes a string and returns a bool, unlike the other commands here, which return
            // Unit.
            RemoveContactReactiveCommand = ReactiveCommand.CreateFromTask<string, bool>(RemoveContactAsync, outputScheduler: RxApp.MainThreadScheduler);
            MoveContactWithPriorityReactiveCommand = ReactiveCommand.CreateFromTask<TaskContactViewModel>(ChangeSelectionAsync,
                outputScheduler: RxApp.MainThreadScheduler);
            LoadPartialHistoryReactiveCommand = ReactiveCommand.CreateFromTask(UploadPartialHistoryAsync, outputScheduler: RxApp.MainThreadScheduler);
            LoadAllContactsReactiveCommand = ReactiveCommand.CreateFromTask(LoadAllContactsAsync, outputScheduler: RxApp.MainThreadScheduler);
            MessageBoxReactiveCommand = ReactiveCommand.CreateFromTask(OnClickMessageBoxButtonAsync, outputScheduler: RxApp.MainThreadScheduler);
            SetSelectedFilePathCommand = ReactiveCommand.CreateFromTask<string>(SetSelectedFilePathImpl, outputScheduler: RxApp.MainThreadScheduler);
            SendMessageToChatReactiveCommand = ReactiveCommand.CreateFromTask<string>(SendMessageToChatAsync, outputScheduler: RxApp.MainThreadScheduler);

            // Starting a task also requires that no contact is busy, checked again whenever a contact
            // is added, removed or changes its status. Switch drops the flags of the previously
            // selected task, so a stale contact never enables the command.
            StartTaskReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<TaskContactViewModel>()
                    .Select(task => task.WhenAnyValue(x => x.CanStartTask))
                    .Switch()
                    .CombineLatest(
                        _contactList.Connect().Select(_ => Unit.Default)
                            .Merge(_contactList.Connect().WhenAnyPropertyChanged(nameof(TaskContactViewModel.TaskStatus)).Select(_ => Unit.Default))
                            .StartWith(Unit.Default),
                        (x, _) => x && !ContactAnyBusyStatus()),
                RxApp.MainThreadScheduler);

            // OfType drops non-task selections, so if a connection or impact contact is selected,
            // the command keeps following the CanStopTask flag of the last task that was selected.
            StopTaskReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<TaskContactViewModel>()
                    .Select(task => task.WhenAnyValue(x => x.CanStopTask))
                    .Switch(),
                    RxApp.MainThreadScheduler);

            // Connect, disconnect and load-tasks follow the same pattern for connection contacts:
            // each reflects one flag of the currently selected connection through Switch.
            ConnectReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<ConnectionContactViewModel>()
                    .Select(connection => connection.WhenAnyValue(x => x.CanConnect))
                    .Switch(),
                RxApp.MainThreadScheduler);

            DisconnectReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<ConnectionContactViewModel>()
                    .Select(connection => connection.WhenAnyValue(x => x.CanDisconnect))
                    .Switch(),
                    RxApp.MainThreadScheduler);

            LoadTasksReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<ConnectionContactViewModel>()
                    .Select(connection => connection.WhenAnyValue(x => x.CanLoadTasks))
                    .Switch(),
                RxApp.MainThreadScheduler);

            // Each emission is true when the latest ConnectionStatusChanged event reported Logged
            // and false for any other status. Repeats are suppressed. Events raised before a
            // subscriber attaches are not seen, and each subscription adds its own event handler.
            var atLeastOneMasterIsConnected = Observable.FromEventPattern<ConnectionStatus>(
                    handler => CommandExecutionService.ConnectionStatusChanged += handler,
                    handler => CommandExecutionService.ConnectionStatusChanged -= handler)
                .Select(x => x.EventArgs == ConnectionStatus.Logged)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler);

            // Enabled only after a Logged event has arrived, and disabled again by the next
            // non-Logged status.
            LoadTasksFromAnyAvailableMasterReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                atLeastOneMasterIsConnected,
                RxApp.MainThreadScheduler);

            // Start and stop for impact contacts read CanStartTask and CanCancelTask from the
            // selected MasterTaskImpactContactViewModel.
            StartTaskImpactReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<MasterTaskImpactContactViewModel>()
                    .Select(task => task.WhenAnyValue(x => x.CanStartTask))
                    .Switch(),
                RxApp.MainThreadScheduler);

            StopTaskImpactReactiveCommand = ReactiveCommand.CreateFromTask<IChatCommandArgs>(HandleCommandAsync,
                this.WhenAnyValue(x => x.SelectedContactViewModel)
                    .OfType<MasterTaskImpactContactViewModel>()
                    .Select(task => task.WhenAnyValue(x => x.CanCancelTask))
                    .Switch(),
                RxApp.MainThreadScheduler);

            // Setting the search string to empty, rather than null, lets the filter subscription
            // below run again and restore the full list.
            ClearSearchCommand = ReactiveCommand.Create(() =>
            {
                ContactsSearchString = string.Empty;
            }, outputScheduler: RxApp.MainThreadScheduler);

            HideMasterTaskImpactContactsReactiveCommand = ReactiveCommand.CreateFromTask(RemoveExtraMasterTaskImpactContactsAsync, outputScheduler: RxApp.MainThreadScheduler);
            UpdateMasterTaskImpactContactsReactiveCommand = ReactiveCommand.CreateFromTask<List<MasterTaskImpactInfo>>(UpdateMasterTaskImpactContactsAsync,
                outputScheduler: RxApp.MainThreadScheduler);

            // Привязываем сервисные команды
            CommandExecutionService.CreateServiceCommands(UpdateMasterTaskImpactContactsReactiveCommand);

            // Must exist before activation, because the active-chat lookup searches this
            // collection.
            _chatViewModels = new ObservableCollection<ChatViewModel>();

            this.WhenActivated(d =>
            {
                // Any emits true and completes on the first Logged event, so
                // RefreshDefualtLoadingTasksArgs runs at most once per activation.
                atLeastOneMasterIsConnected.Any(x => x == true).DistinctUntilChanged()
                    .Subscribe(x =>
                    {
                        RefreshDefualtLoadingTasksArgs();
                    })
                    .DisposeWith(d);

                // Every selected contact needs a chat with the same ContactGuid: First throws
                // InvalidOperationException when none matches, which ends this pipeline with an
                // error. ActiveChatViewModel is null until the first selection gets through.
                sharedSelectedContactObservable
                    .Select(contactViewModel => _chatViewModels.First(chatViewModel => contactViewModel.ContactGuid == chatViewModel.ContactGuid))
                    .ToProperty(this, x => x.ActiveChatViewModel, out _activeChatViewModel, initialValue: null, scheduler: RxApp.MainThreadScheduler).DisposeWith(d);

                // Runs ChangeCurrentContact for every new non-null active chat, including chats
                // that are already initialized.
                this.WhenAnyValue(x => x.ActiveChatViewModel)
                    .WhereNotNull()
                    .Subscribe(_ => ChangeCurrentContact())
                    .DisposeWith(d);

                // History and launches load only for a chat not yet initialized, so switching back
                // to a loaded chat does not reload it. The loading command is created anew on each
                // activation.
                this.WhenAnyValue(x => x.ActiveChatViewModel)
                    .WhereNotNull()
                    .Where(chatViewModel => !chatViewModel.IsInitialized)
                    .Select(_ => Unit.Default)
                    .InvokeCommand(ReactiveCommand.CreateFromTask(LoadChatHistoryAndLaunchesAsync))
                    .DisposeWith(d);

                this.WhenAnyValue(x => x.ContactsSearchString)
                    .WhereNotNull()
                    .Subscribe(x => FilterContactsList(x))
                    .DisposeWith(d);

                // Copies the backing properties into read-only helpers on the UI thread. Null
                // values are filtered out, so a helper keeps its last value.
                this.WhenAnyValue(x => x.IsVisibleMessageBoxButtonProperty).WhereNotNull()
                    .ToProperty(this, x=>x.IsVisibleMessageBoxButton, out _isVisibleMessageBoxButton, scheduler: RxApp.MainThreadScheduler).DisposeWith(d);

                this.WhenAnyValue(x => x.IsChatVisibleProperty).WhereNotNull()
                    .ToProperty(this, x => x.IsChatVisible, out _isChatVisible, scheduler: RxApp.MainThreadScheduler).DisposeWith(d);

                // Any change in the contact count pushes the full chat and contact lists to the
                // searching service and refreshes the impact contacts. The null-conditional covers
                // _masterManager before it is assigned near the end of the constructor.
                this.WhenAnyValue(x => x.Contacts.Count).Subscribe(_ =>
                {
                    CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);
                    _masterManager?.UpdateMasterTaskImpactContacts();
                }).DisposeWith(d);

                // Loads the contacts on each activation. Disposing the subscription on
                // deactivation stops only observation of the result.
                LoadAllContactsReactiveCommand.Execute().Subscribe().DisposeWith(d);

                // Runs when the view deactivates, after the subscriptions above, and writes the
                // unread message state to file.
                Disposable.Create(() =>
                {
                    UnreadMessageService.SaveUnreadMessagesToFile();
                }).DisposeWith(d);
            });

            // The same searching service instance is given both to the command execution service
            // and to the master manager below.
            _contactSearchingService = new ContactSearchingService();
            commandExecutionService.SetServices(
                _contactSearchingService
                );

            _messagesManager = new MessagesManager();

            // .Value is read a few lines later when the managers are registered, so the
            // RobotManager is created during this constructor.
            _robotManagerLazy = new Lazy<RobotManager>(() => new RobotManager(RobotLaunchService, _messagesManager));

            // One MessagesManager instance is shared by the robot manager, the master manager and
            // the command execution service.
            _masterManager = new MasterTaskImpactContactManager(_contactSearchingService, _messagesManager);
            _masterManager.SetCommands(HideMasterTaskImpactContactsReactiveCommand);

            commandExecutionService.SetManagers(_messagesManager, _robotManagerLazy.Value, _masterManager);
            // Incoming activity messages, answers, and robot stops or exceptions are routed to
            // this view model's handlers.
            commandExecutionService.SetActivityServerEventHandlers(ActivityConnection_RecieveMessage, ActivityConnection_AnswerMessage,
                ActivityConnection_RobotStopOrException);
        }

        #region Interactions

        /// <summary>
        /// Interactions are raised by the view model and handled by the view. The first type
        /// argument is the input and the second the value the handler returns.
        /// </summary>
        public Interaction<int, Unit> SwitchSelectedContactInteraction { get; } = new();

        /// <summary>
        /// The nullable result lets the handler return no path.
        /// </summary>
        public Interaction<FileDialogArgs, string?> ShowFileDialogInteraction { get; } = new();

        /// <summary>
        /// The handler receives the current settings data and returns the data to apply.
        /// </summary>
        public Interaction<AllSettingsWindowData, AllSettingsWindowData> ShowSettingsDialogInteraction { get; } = new();

        public Interaction<MessageBoxArgs, DialogResult> ShowMessageBoxInteraction { get; } = new();

        public Interaction<MessageBoxArgsWithOption, DialogResult> ShowMessageBoxWithCheckboxInteraction { get; } = new();

        /// <summary>
        /// Each edit interaction passes a contact to the view and gets back the edited contact of
        /// the same type.
        /// </summary>
        public Interaction<LocalTaskContact, LocalTaskContact> EditLocalTaskContactInteraction { get; } = new();

        public Interaction<MasterTaskContact, MasterTaskContact> EditMasterTaskContactInteraction { get; } = new();

        public Interaction<MasterTaskImpactContact, MasterTaskImpactContact> EditMasterTaskImpactContactInteraction { get; } = new();

        public Interaction<MasterConnectionContact, MasterConnectionContact> EditMasterConnectionContactInteraction { get; } = new();

        public Interaction<MasterConnectionContact, MasterConnectionContact> ShowMasterConnectionWindowInteraction { get; } = new();

        /// <summary>
        /// The handler receives the master tasks view model and returns it after the user's
        /// selection.
        /// </summary>
        public Interaction<MasterTasksViewModel, MasterTasksViewModel> ShowMasterProjectsInteraction { get; } = new();

        /// <summary>
        /// The bool tells the view which commands icon to show.
        /// </summary>
        public Interaction<bool, Unit> ChangeCommandsIconInteraction { get; } = new();

        /// <summary>
        /// The handler plays the send animation; it takes and returns no data.
        /// </summary>
        public Interaction<Unit, Unit> RunSendAnimationInteraction { get; } = new();

        #endregion
    }
}
