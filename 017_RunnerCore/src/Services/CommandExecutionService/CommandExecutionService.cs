/*
 * Hub for chat commands. It keeps a registry mapping each command instance to the contact types it
 * serves and matches typed chat messages against command templates. It also builds fresh action
 * commands from argument objects, wires activity-server events and raises master connection
 * events. Setup is split across SetServices, SetManagers, SetActivityServerEventHandlers and
 * CreateServiceCommands, and later calls read that state. For example, CanRunCommand reads
 * Managers, and InitializeActivityConnection reads the stored handlers.
 */
using ReactiveUI;
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Builders;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Runner;
using Runner.Core.Contacts.Tasks;
using Runner.Core.Exceptions;
using Runner.Core.Managers;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models.ChatCommands;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.Models.ChatCommands.ActionCommands;
using Runner.Core.Models.ChatCommands.TalkingCommands;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Services.ContactSearchingService;
using Runner.Core.Statuses;
using Runner.Core.ViewModels.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace Runner.Core.Services.CommandExecutionService
{
	public class CommandExecutionService : ICommandExecutionService
	{
		public event EventHandler<CustomContactEnvironmentData> MasterConnectionStateChanged;
		public event EventHandler<ConnectionStatus> ConnectionStatusChanged;
		/// <summary>
		/// Registry of shared command instances to the contact types they apply to;
		/// TryAnalyzeMessage returns the first match in the dictionary's enumeration order.
		/// </summary>
		private readonly Dictionary<IChatCommand, List<Type>> _commandsAndContacts;
		/// <summary>
		/// Stored by SetActivityServerEventHandlers. InitializeActivityConnection subscribes these
		/// delegates and RemoveActivityEvents unsubscribes them, so removal only matches while
		/// these references stay the same.
		/// </summary>
		private EventHandler<CommunicatorMessage> _receivedMessage;
		private EventHandler<CommunicatorMessage> _answerMessage;
		private EventHandler<bool> _robotStopOrException;
		/// <summary>
		/// Set by CreateServiceCommands; until then UpdateTaskImpactContacts does nothing.
		/// </summary>
		private ReactiveCommand<List<MasterTaskImpactInfo>, Unit> _updateTaskImpactContactsReactiveCommand;

		/// <summary>
		/// Builds a new list of the registered commands on each access.
		/// </summary>
		public List<IChatCommand> AllCommands => _commandsAndContacts.Keys.ToList();

		public CommandExecutionService()
		{
			_commandsAndContacts = new();
		}

		public InnerManagers Managers { get; private set; }

		public InnerServices Services { get; private set; }

		public bool MasterTasksLoading { get; set; }

		public void SetServices(ContactSearchingService.ContactSearchingService contactSearchingService)
		{
			Services = new InnerServices(contactSearchingService);
		}

		public void SetActivityServerEventHandlers(EventHandler<CommunicatorMessage> receivedMessage, EventHandler<CommunicatorMessage> answerMessage, EventHandler<bool> robotStopOrException)
		{
			_receivedMessage = receivedMessage;
			_answerMessage = answerMessage;
			_robotStopOrException = robotStopOrException;
		}

		/// <summary>
		/// Stores the update command, then registers each built-in command with the exact contact
		/// types it accepts: task contacts, the master connection contact, task impact contacts or
		/// RunnerContact.
		/// </summary>
		public void CreateServiceCommands(ReactiveCommand<List<MasterTaskImpactInfo>, Unit> updateTaskImpactContactsReactiveCommand)
		{
			_updateTaskImpactContactsReactiveCommand = updateTaskImpactContactsReactiveCommand;
			AddCommandToList(new StopTaskCommand(), new List<Type> { typeof(LocalTaskContact), typeof(MasterTaskContact) });
			AddCommandToList(new StartTaskCommand(), new List<Type> { typeof(LocalTaskContact), typeof(MasterTaskContact) });

			AddCommandToList(new DisconnectCommand(), new List<Type> { typeof(MasterConnectionContact) });
			AddCommandToList(new ConnectCommand(), new List<Type> { typeof(MasterConnectionContact) });
			AddCommandToList(new LoadTasksCommand(), new List<Type> { typeof(MasterConnectionContact) });

			AddCommandToList(new StartTaskImpactCommand(), new List<Type> { typeof(MasterTaskImpactContact) });
			AddCommandToList(new CancelTaskImpactCommand(), new List<Type> { typeof(MasterTaskImpactContact) });

			AddCommandToList(new SayHelloCommand(), new List<Type> { typeof(RunnerContact) });
			AddCommandToList(new AskHowAreYouCommand(), new List<Type> { typeof(RunnerContact) });
			AddCommandToList(new CallToadCommand(), new List<Type> { typeof(RunnerContact) });
		}

		public void UpdateTaskImpactContacts(List<MasterTaskImpactInfo> masterTaskImpactInfos)
		{
			// Execute returns an observable that does nothing until subscribed, so Subscribe is
			// what runs the command; the null check skips it before CreateServiceCommands has run.
			_updateTaskImpactContactsReactiveCommand?.Execute(masterTaskImpactInfos).Subscribe();
		}

		public void SetManagers(MessagesManager messagesManager, RobotManager robotManager, MasterTaskImpactContactManager masterManager)
		{
			Managers = new InnerManagers(messagesManager, robotManager, masterManager);
		}

		public IChatActionCommand InitializeChatActionCommand(IChatCommandArgs args)
		{
			// Each argument type maps to a new command carrying its chat message and source and
			// target GUIDs. Only StartTaskArgs adds an extra object, its robot; the rest pass an
			// empty list. Null or unknown argument types reach default and return null.
			switch (args)
			{
				case StartTaskArgs startTaskArgs:
					StartTaskCommand startTaskCommand = new();
					startTaskCommand.CreateArgs(startTaskArgs.MessageForChat, startTaskArgs.SourceContactGuid, startTaskArgs.TargetContactGuid,
						new List<object> { startTaskArgs.RobotExtended });
					return startTaskCommand;
				case StopTaskArgs stopTaskArgs:
					StopTaskCommand stopTaskCommand = new();
					stopTaskCommand.CreateArgs(stopTaskArgs.MessageForChat, stopTaskArgs.SourceContactGuid, stopTaskArgs.TargetContactGuid, new List<object>());
					return stopTaskCommand;
				case ConnectArgs connectArgs:
					ConnectCommand connectCommand = new();
					connectCommand.CreateArgs(connectArgs.MessageForChat, connectArgs.SourceContactGuid, connectArgs.TargetContactGuid, new List<object>());
					return connectCommand;
				case DisconnectArgs disconnectArgs:
					DisconnectCommand disconnectCommand = new();
					disconnectCommand.CreateArgs(disconnectArgs.MessageForChat, disconnectArgs.SourceContactGuid, disconnectArgs.TargetContactGuid, new List<object>());
					return disconnectCommand;
				case LoadTasksArgs loadTasksArgs:
					LoadTasksCommand loadTasksCommand = new();
					loadTasksCommand.CreateArgs(loadTasksArgs.MessageForChat, loadTasksArgs.SourceContactGuid, loadTasksArgs.TargetContactGuid, new List<object>());
					return loadTasksCommand;
				case StartTaskImpactArgs startProdBoostArgs:
					StartTaskImpactCommand startTaskImpactCommand = new();
					startTaskImpactCommand.CreateArgs(startProdBoostArgs.MessageForChat, startProdBoostArgs.SourceContactGuid, startProdBoostArgs.TargetContactGuid, new List<object>());
					return startTaskImpactCommand;
				case CancelTaskImpactArgs cancelTaskCreationArgs:
					CancelTaskImpactCommand cancelTaskImpactCommand = new();
					cancelTaskImpactCommand.CreateArgs(cancelTaskCreationArgs.MessageForChat, cancelTaskCreationArgs.SourceContactGuid, cancelTaskCreationArgs.TargetContactGuid, new List<object>());
					return cancelTaskImpactCommand;
				default:
					return null;
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if an equal command is already registered.
		/// </summary>
		public void AddCommandToList(IChatCommand commandToAdd, List<Type> contacts)
		{
			_commandsAndContacts.Add(commandToAdd, contacts);
		}

		/// <summary>
		/// Matching ignores case. A CharactersChain template matches anywhere in the message as a
		/// substring, while a Word template must equal a whole space-separated word. Action
		/// commands are skipped unless the message contains the runner phrase checked by
		/// CheckActionExceptions. A message and target contact must both be non-null.
		/// </summary>
		public bool TryAnalyzeMessage(string message, MessageSenderType sender, IContact targetContact, out IChatCommand command)
		{
			// Uses List.Contains on the runtime type, so only exact registered types count; a
			// subclass of a registered contact type matches nothing.
			IEnumerable<KeyValuePair<IChatCommand, List<Type>>> suitingCommands = _commandsAndContacts.Where(x => x.Value.Contains(targetContact.GetType()));
			// Splits on single spaces only, so punctuation stays attached: "stop," won't equal a
			// Word template "stop".
			string[] words = message.Split(' ');
			foreach (KeyValuePair<IChatCommand, List<Type>> pair in suitingCommands)
			{
				foreach (CommandTemplate commandTemplate in pair.Key.CommandTemplates)
				{
					if (commandTemplate.Type is CommandTemplateType.CharactersChain && message.Contains(commandTemplate.Text, StringComparison.InvariantCultureIgnoreCase))
					{
						if (CheckActionExceptions(message) && pair.Key is IChatActionCommand)
						{
							continue;
						}

						command = pair.Key;
						return true;
					}

					if (commandTemplate.Type is CommandTemplateType.Word)
					{
						for (int i = 0; i < words.Length; i++)
						{
							if (commandTemplate.Text.Equals(words[i], StringComparison.InvariantCultureIgnoreCase))
							{
								if (CheckActionExceptions(message) && pair.Key is IChatActionCommand)
								{
									continue;
								}

								command = pair.Key;
								return true;
							}
						}
					}
				}
			}
			command = null;
			return false;
		}

		/// <summary>
		/// Gets the server for the task and source GUIDs from the factory and attaches the handlers
		/// stored by SetActivityServerEventHandlers, which should therefore run first.
		/// </summary>
		public CommunicatorActivityServer InitializeActivityConnection(ContactViewModel contactTask, ContactViewModel contactSource)
		{
			CommunicatorActivityServer communicatorActivityServer = CommunicatorActivityServerFactory.GetServer(contactTask.ContactGuid, contactSource.ContactGuid);
			communicatorActivityServer.RecieveMessage += _receivedMessage;
			communicatorActivityServer.AnswerMessage += _answerMessage;
			communicatorActivityServer.OnErrorOrException += _robotStopOrException;
			return communicatorActivityServer;
		}

		/// <summary>
		/// Determines whether passed command can be run.
		/// </summary>
		public async Task<bool> CanRunCommand(IChatCommand command)
		{
			// While master tasks are loading, another LoadTasksCommand is refused and a "still
			// loading" message is sent through Managers, so SetManagers must have run; every other
			// command is allowed.
			if (MasterTasksLoading && command is LoadTasksCommand)
			{
				await Managers.MessagesManager.MakeAndSendBaseConnectionMessage(ChatMessageBuilder.TasksAreStillLoading());
				return false;
			}
			return true;
		}

		public void RemoveActivityEvents(Robot.Core.IRobotExtended robot)
		{
			// Uses the parameterless GetServer, not the GUID overload used when connecting. It
			// detaches the stored handlers, and also detaches the server's stop and exception
			// handlers from the robot.
			CommunicatorActivityServer communicatorActivityServer = CommunicatorActivityServerFactory.GetServer();

			communicatorActivityServer.RecieveMessage -= _receivedMessage;
			communicatorActivityServer.AnswerMessage -= _answerMessage;
			communicatorActivityServer.OnErrorOrException -= _robotStopOrException;
			robot.OnStop -= communicatorActivityServer.Robot_OnStop;
			robot.OnRobotException -= communicatorActivityServer.Robot_OnException;

			// If the server still reports a pending send, a default message is sent under the
			// runner ID with null as the second argument.
			if (communicatorActivityServer.IsWaitingSend)
			{
				communicatorActivityServer.SendDefaultMessage(RunnerInfo.RUNNER_ID, null);
			}
		}

		public void CallDisconnectedFromMasterEvent()
		{
			// Clears address and username on the GetInstance object before raising events, so
			// handlers receive the cleared data, followed by NotLogged.
			CustomContactEnvironmentData customData = CustomContactEnvironmentData.GetInstance();
			customData.ConnectedMasterAddress = null;
			customData.ConnectedMasterUsername = null;
			MasterConnectionStateChanged?.Invoke(this, customData);
			ConnectionStatusChanged?.Invoke(this, ConnectionStatus.NotLogged);
		}

		public void CallConnectedToMasterEvent(string connectedMasterAddress, string connectedUsername)
		{
			// Fills the GetInstance object before raising events, so MasterConnectionStateChanged
			// handlers already see the new address and username, followed by Logged.
			CustomContactEnvironmentData customData = CustomContactEnvironmentData.GetInstance();
			customData.ConnectedMasterAddress = connectedMasterAddress;
			customData.ConnectedMasterUsername = connectedUsername;
			MasterConnectionStateChanged?.Invoke(this, customData);
			ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Logged);
		}

		/// <summary>
		/// Returns true when the message lacks the runner phrase, compared case-insensitively;
		/// TryAnalyzeMessage then skips action commands.
		/// </summary>
		private static bool CheckActionExceptions(string message)
		{
			return !message.Contains("evvivio runner", StringComparison.InvariantCultureIgnoreCase);
		}
	}

	/// <summary>
	/// Read-only holder for the managers given to SetManagers; replacing a manager means calling
	/// SetManagers again.
	/// </summary>
	public class InnerManagers
	{
		public InnerManagers(MessagesManager messagesManager, RobotManager robotManager, MasterTaskImpactContactManager masterManager)
		{
			MessagesManager = messagesManager;
			RobotManager = robotManager;
			MasterManager = masterManager;
		}

		public MessagesManager MessagesManager { get; }

		public RobotManager RobotManager { get; }

		public MasterTaskImpactContactManager MasterManager { get; }
	}

	/// <summary>
	/// Read-only holder for the contact searching service given to SetServices.
	/// </summary>
	public class InnerServices
	{
		public InnerServices(ContactSearchingService.ContactSearchingService contactSearchingService)
		{
			ContactSearchingService = contactSearchingService;
		}

		public ContactSearchingService.ContactSearchingService ContactSearchingService { get; }
	}
}
