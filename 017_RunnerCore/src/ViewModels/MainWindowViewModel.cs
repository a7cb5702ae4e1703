/*
 * Holds the state of the main window's view model as fields only: a contact list and its read-only
 * view, the open chats, the managers and services it calls, the selected contact and current task,
 * the pop-up visibility flags and the argument objects for connect, task and impact actions.
 */
using DynamicData;
using EvvivioRpa.Nuget;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Custom;
using Runner.Core.Managers;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.Settings;
using Runner.Core.Services;
using Runner.Core.Services.ContactSearchingService;
using Runner.Core.ViewModels.Contacts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Abstractions;

namespace Runner.Core.ViewModels
{
    /// <summary>
    /// Hlavní okno. Má místa pro jednotlivé kouzky aplikace
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase , IActivatableViewModel
    {
        private const int AcceptableQuantitySystemMessage = 3;
        
        /// <summary>
        /// DynamicData's editable source list of contacts, kept next to a read-only observable
        /// collection of the same element type.
        /// </summary>
        private readonly ISourceList<ContactViewModel> _contactList;
        private readonly ReadOnlyObservableCollection<ContactViewModel> _contactListOutput;
        private readonly ObservableCollection<ChatViewModel> _chatViewModels;
        /// <summary>
        /// Lazy creates the RobotManager only on first access to Value, and by default that
        /// creation is thread-safe.
        /// </summary>
        private readonly Lazy<RobotManager> _robotManagerLazy;
        private readonly MessagesManager _messagesManager;
        private readonly MasterTaskImpactContactManager _masterManager;
        private readonly IUnreadMessageService _unreadMessageService;
        private readonly IRpaPackageManager _rpaPackageManager;
        private readonly IFileSystem _fileSystem;
        private readonly IParameterService _parameterService;
        private readonly ContactSearchingService _contactSearchingService;
        private SettingsModel _settingsModel;
        private Guid _upContactGuid;
        public ChatUserMessagesCache UpDownMessageHelper;
        /// <summary>
        /// Last in, first out: Pop returns the most recently pushed contact id first.
        /// </summary>
        public readonly Stack<Guid> HistoryContacts = new();
        private CustomContactEnvironmentData _environmentData;
        private string url;
        private ContactViewModel _selectedContactViewModel;
        private string _currentTask;
        private bool _isPopUpConnect;
        private bool _isPopUpLoad;
        private bool _isPopUpTask;
        private bool _isPopUpSettings;
        private bool _isStickyScroll;
        /// <summary>
        /// Argument objects for the task, connection and impact actions, stored per instance.
        /// </summary>
        private StartTaskArgs _startTaskArgs;
        private StopTaskArgs _stopTaskArgs;
        private ConnectArgs _connectArgs;
        private DisconnectArgs _disconnectArgs;
        private LoadTasksArgs _refreshTaskArgs;
        private LoadTasksArgs _firstAutenticateArgs;
        private StartTaskImpactArgs _startTaskImpactArgs;
        private CancelTaskImpactArgs _cancelTaskImpactArgs;
        private bool _isPopUpDetail;
        private bool _isRemoveButtonsContact;
        /// <summary>
        /// ReactiveUI helpers back read-only properties whose values come from observables, so
        /// these fields are never set directly.
        /// </summary>
        private ObservableAsPropertyHelper<ChatViewModel> _title;
        private ObservableAsPropertyHelper<bool> _isPopUpUpdate;
        private ObservableAsPropertyHelper<bool> _isPopUpSettingsApp;
    }
}
