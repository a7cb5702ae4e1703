using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Web;

using DynamicData;
using DynamicData.Binding;

using Newtonsoft.Json;

using NLog;

using ReactiveUI;

using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.OldData;
using Runner.Core.Contacts.Paths;
using Runner.Core.Localization;
using Runner.Core.Managers;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.RobotLaunch;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Statuses;
using Runner.Core.Util;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Custom;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Core.ViewModels.Contacts.Runner;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Core.ViewModels.Messages;
using Runner.Logging;

namespace Runner.Core.ViewModels;
public partial class MainWindowViewModel : ViewModelBase, IActivatableViewModel
{
	private bool ValidateRunnerContactMessages()
	{
		// Assumes the chat holds at least one message; an empty list throws. CRLF pairs are
		// stripped on both sides so a line-ending difference alone does not fail the match.
		MessageViewModel first = ActiveChatViewModel.Messages[0];
		return first.SenderType == MessageSenderType.Runner &&
			first.TextMessage.Replace("\r\n", string.Empty) == Localization.Resources.ChatViewModel_EmptyHistory.Replace("\r\n", string.Empty);
	}
	private bool ValidateSelectedRunnerHelloMessage()
	{
		// Assumes at least two messages and checks the second one against the hello text, ignoring
		// CRLF pairs.
		MessageViewModel second = ActiveChatViewModel.Messages[1];
		return second.SenderType == MessageSenderType.Runner &&
			second.TextMessage.Replace("\r\n", string.Empty) == Localization.Resources.SelectedRunnerContact_HelloMessage.Replace("\r\n", string.Empty);
	}
	private bool ValidateSelectedRunnerLicenseMessage()
	{
		// Assumes at least three messages and checks the third one against the licence error text,
		// ignoring CRLF pairs.
		MessageViewModel third = ActiveChatViewModel.Messages[2];
		return third.SenderType == MessageSenderType.Runner &&
			third.TextMessage.Replace("\r\n", string.Empty) == Localization.Resources.ChatMessageBuilder_LicenseError.Replace("\r\n", string.Empty);
	}
	/// <summary>
	/// Connection buttons are enabled only when the incoming flag is true and no contact is busy.
	/// </summary>
	private bool MakeAllNecessaryConnectionButtonsActive(bool x)
	{
		return x && !ContactAnyBusyStatus();
	}


	private void AddContactOnStatusChangedAction(EventHandler<ConnectionStatus> handler)
	{
		CommandExecutionService.ConnectionStatusChanged += handler;
	}
	private void DeleteContactOnStatusChangedAction(EventHandler<ConnectionStatus> handler)
	{
		CommandExecutionService.ConnectionStatusChanged -= handler;
	}
	private void ClearSearchText()
	{
		ContactsSearchString = string.Empty;
	}
	private void SetAbilityToLoadAllImpacts(bool x)
	{
		RefreshDefualtLoadingTasksArgs();
	}
	private ChatViewModel FindChatByContact(ContactViewModel contactViewModel)
	{
		// Throws if no chat has the contact's GUID, so a chat must exist before its contact can be
		// selected.
		return _chatViewModels.First(chatViewModel => contactViewModel.ContactGuid == chatViewModel.ContactGuid);
	}
	private void ChangeContact(ChatViewModel x)
	{
		ChangeCurrentContact();
	}
	private void FilterContactsByString(string searchString)
	{
		FilterContactsList(searchString);
	}
	private void OnContactCountChanged(int count)
	{
		CommandExecutionService.Services.ContactSearchingService.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);
		// The master manager may not exist yet; then only the search service is refreshed.
		_masterManager?.UpdateMasterTaskImpactContacts();
	}

	private RobotManager MakeRobotManager()
	{
		return new RobotManager(RobotLaunchService, _messagesManager);
	}

	/// <summary>
	/// A task id alone is not enough to match; the master GUID must match too.
	/// </summary>
	internal static bool IsImpactInfoOfContact(MasterTaskImpactInfo info, MasterTaskImpactContact contact)
	{
		return info.TaskId == contact.IdInMaster && info.MasterGuid == contact.MasterConnectionGuid;
	}

	private void OnActivated(IObservable<bool> atLeastOneMasterIsConnected, IObservable<ContactViewModel> sharedSelectedContactObservable, CompositeDisposable d)
	{
		// Any emits true as soon as one master connects, or false only if the source completes
		// first. The loading arguments are refreshed at that point, not on every connection
		// change.
		d.Add(atLeastOneMasterIsConnected.Any(x => x)
			.DistinctUntilChanged()
			.Subscribe(x => RefreshDefualtLoadingTasksArgs())
		);
		d.Add(sharedSelectedContactObservable
			.Select(contactViewModel => FindChatByContact(contactViewModel))
			.ToProperty(this, x => x.ActiveChatViewModel, out _activeChatViewModel, scheduler: RxApp.MainThreadScheduler));
		d.Add(this.WhenAnyValue(x => x.ActiveChatViewModel)
			.WhereNotNull()
			.Subscribe(x => ChangeCurrentContact()));
		// History loads only for chats that are not yet initialized. While the command runs it
		// cannot execute, so a selection made during a load does not start a second load.
		d.Add(this.WhenAnyValue(x => x.ActiveChatViewModel)
			.WhereNotNull()
			.Where(chatViewModel => !chatViewModel.IsInitialized)
			.Select(_ => Unit.Default)
			.InvokeCommand(ReactiveCommand.CreateFromTask(LoadChatHistoryAndLaunchesAsync))
		);
		d.Add(this.WhenAnyValue(x => x.ContactsSearchString)
			.WhereNotNull()
			.Subscribe(x => FilterContactsList(x)));

		IObservable<bool> isMessageBoxButtonVisible = this.WhenAnyValue(x => x.IsVisibleMessageBoxButtonProperty)
			.WhereNotNull();
		d.Add(isMessageBoxButtonVisible
			.ToProperty(this, x => x.IsVisibleMessageBoxButton, out _isVisibleMessageBoxButton, scheduler: RxApp.MainThreadScheduler));

		IObservable<bool> isChatVisible = this.WhenAnyValue(x => x.IsChatVisibleProperty)
			.WhereNotNull();
		d.Add(isChatVisible
			.ToProperty(this, x => x.IsChatVisible, out _isChatVisible, scheduler: RxApp.MainThreadScheduler));

		// Any add or remove of a contact resyncs the search service and the impact contacts with
		// the current lists.
		d.Add(this.WhenAnyValue(x => x.Contacts.Count)
			.Subscribe(x =>
			{
				CommandExecutionService.Services.ContactSearchingService
					.UpdateAllContactsAndChatsInService(_chatViewModels, Contacts);
				_masterManager?.UpdateMasterTaskImpactContacts();
			})
		);
		d.Add(LoadAllContactsReactiveCommand.Execute().Subscribe());

		// Unread messages are saved to file when the view deactivates.
		d.Add(Disposable.Create(() =>
		{
			UnreadMessageService.SaveUnreadMessagesToFile();
		}));
	}

	/// <summary>
	/// Each contact is handled in its own try block. A failing contact is reported and logged, and
	/// the loop goes on with the next one.
	/// </summary>
	private void AddCustomContacts(IExtendedList<ContactViewModel> edit, List<CustomContact> allCustomContacts, List<CustomContactInitData> customContactsInitData)
	{
		foreach (CustomContact nextCustomContact in allCustomContacts)
		{
			try
			{
				nextCustomContact.FillEnvironmentData(this, _environmentData);
				CustomContactInitData initData = new CustomContactInitData();
				// The first stored entry with the same stored name is used. With no match, a new
				// empty init data is passed instead.
				List<CustomContactInitData> storedInitData = customContactsInitData
					.Where(x => x.StoredUniqueObjectName.Equals(nextCustomContact.StoredUniqueObjectName))
					.ToList();
				if (storedInitData.Count > 0)
				{
					initData = storedInitData[0];
				}
				nextCustomContact.SetInitData(initData);
				// Init and BuildPaths run before the checks, so the checks see the values as they
				// stand after init.
				nextCustomContact.Init();
				nextCustomContact.BuildPaths();

				// The name and GUID must be unique among contacts already in the list. Because
				// this check runs before the empty-name and pattern checks, its error wins for a
				// clashing name.
				if (_contactList.Items.Any(x => x.DisplayName.Equals(nextCustomContact.DisplayStyle.DisplayName)))
				{
					throw new Exception(Localization.Resources.MainWindowViewModel_ContactNameIsAlreadyInUse + nextCustomContact.DisplayStyle.DisplayName);
				}
				if (_contactList.Items.Any(x => x.ContactGuid.Equals(nextCustomContact.Guid)))
				{
					throw new Exception(string.Format(Localization.Resources.MainWindowViewModel_SameContactGuid, nextCustomContact.Guid));
				}
				if (nextCustomContact.DisplayStyle.DisplayName.Length > ContactHelper.MaxContactDisplayNameLength)
				{
					throw new Exception(string.Format(Localization.Resources.MainWindowViewModel_TooLongName, ContactHelper.MaxContactDisplayNameLength) + nextCustomContact.DisplayStyle.DisplayName);
				}
				// Description, representation and icon letters are optional. Their length is
				// checked only when they are present.
				if (!string.IsNullOrWhiteSpace(nextCustomContact.Description) && nextCustomContact.Description.Length > ContactHelper.MaxContactDescriptionLength)
				{
					throw new Exception(string.Format(Localization.Resources.MainWindowViewModel_TooLongDescription, ContactHelper.MaxContactDescriptionLength));
				}
				if (!string.IsNullOrWhiteSpace(nextCustomContact.SelectedContactRepresentation) && nextCustomContact.SelectedContactRepresentation.Length > ContactHelper.MaxRepresentationLength)
				{
					throw new Exception(string.Format(Localization.Resources.MainWindowViewModel_TooLongRepresentation, ContactHelper.MaxRepresentationLength));
				}
				if (!string.IsNullOrEmpty(nextCustomContact.DisplayStyle.IconLetters) && nextCustomContact.DisplayStyle.IconLetters.Length > ContactHelper.MaxIconCharactersLength)
				{
					throw new Exception(string.Format(Localization.Resources.MainWindowViewModel_TooLongIconSymbols, ContactHelper.MaxIconCharactersLength));
				}
				if (string.IsNullOrEmpty(nextCustomContact.DisplayStyle.DisplayName))
				{
					throw new Exception(Localization.Resources.MainWindowViewModel_EmptyContactDisplayNameError);
				}
				if (!ContactHelper.ContactDisplayNameRegex.IsMatch(nextCustomContact.DisplayStyle.DisplayName))
				{
					throw new Exception(Localization.Resources.MainWindowViewModel_BadContactDisplayName);
				}
				if (!string.IsNullOrWhiteSpace(nextCustomContact.DisplayStyle.IconLetters) && !ContactHelper.ContactCharactersRegex.IsMatch(nextCustomContact.DisplayStyle.IconLetters))
				{
					throw new Exception(Localization.Resources.MainWindowViewModel_BadIconCharacters);
				}

				CustomContactViewModel customContactViewModel = new CustomContactViewModel(nextCustomContact, ClearChatHistoryReactiveCommand, MoveContactWithPriorityReactiveCommand, OpenHistoryFolderReactiveCommand);
				_messagesManager.SubscribeToCustomContactEvents(nextCustomContact);
				CommandExecutionService.MasterConnectionStateChanged += nextCustomContact.FillEnvironmentData;
				ChatViewModel chatViewModel = new ChatViewModel(nextCustomContact.Guid, LoadPartialHistoryReactiveCommand);
				// The same index is used for the chat list and the contact list so the two stay
				// aligned position by position.
				int insertIndex = GetContactInsertIndex(customContactViewModel);
				_chatViewModels.Insert(insertIndex, chatViewModel);
				_unreadMessageService.SetBind(new object[] { customContactViewModel, chatViewModel });
				edit.Insert(insertIndex, customContactViewModel);

				if (nextCustomContact.HelloMessages != null)
				{
					// A receiver marked as just added is registered only around the hello messages
					// and removed after they are sent.
					IMessageReceiver receiver = new ChatMessageReceiver(chatViewModel, MessageReceiverContactType.JustAdded);
					List<IMessageReceiver> receivers = [receiver];
					_messagesManager.MessagesSender.AddNewRecievers(receivers);
					foreach (string helloMessage in nextCustomContact.HelloMessages)
					{
						Task.Delay(200);
						// An empty From is passed as null.
						string? from = string.IsNullOrEmpty(nextCustomContact.From) ? null : nextCustomContact.From;
						_messagesManager.MakeAndSendCustomContactHelloMessageAsync(helloMessage, chatViewModel.ContactGuid, from).ConfigureAwait(false);
					}
					_messagesManager.MessagesSender.RemoveReceivers(receivers).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// The error names the contact's class name, because the display name may be the
				// value that failed.
				string errorText = string.Format(Localization.Resources.MainWindowViewModel_ErrorLoadingCustomContactFromType, nextCustomContact.ClassName);
				_messagesManager.MakeAndSendCustomContactCreatingErrorMessageAsync(errorText, ex.Message).ConfigureAwait(false);
				RunnerLogger.Error(errorText);
			}
		}
	}
}
