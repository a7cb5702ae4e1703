/*
 * Declares the contract for a service that turns incoming chat messages into chat commands,
 * decides whether a command may run, and reports the link to a master. Setup methods hand it the
 * message, robot and impact-contact managers, the contact-searching service and the
 * activity-server event handlers. The interface itself sets no call order. Two events publish
 * master connection state and connection status.
 */
using Runner.Core.Models.Messages.MessagesManagement;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts;
using Runner.Core.Contacts.Custom;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Managers;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models.ChatCommands;
using Runner.Core.Models.ChatCommands.ActionCommand;
using Runner.Core.Statuses;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Runner.ActivitiesCommunication;

namespace Runner.Core.Services.CommandExecutionService
{
  public interface ICommandExecutionService
  {
    event EventHandler<CustomContactEnvironmentData> MasterConnectionStateChanged;

    event EventHandler<ConnectionStatus> ConnectionStatusChanged;

    /// <summary>
    /// Takes the master address and username as plain strings, and pairs with
    /// CallDisconnectedFromMasterEvent.
    /// </summary>
    void CallConnectedToMasterEvent(string connectedMasterAddress, string connectedMasterUsername);

    void CallDisconnectedFromMasterEvent();

    /// <summary>
    /// Follows the Try pattern. The bool result says whether analysis produced a command, which
    /// comes back through the out parameter. The sender type and the target contact are inputs to
    /// that analysis.
    /// </summary>
    bool TryAnalyzeMessage(string message, MessageSenderType sender, IContact targetContact, out IChatCommand command);

    void UpdateTaskImpactContacts(List<MasterTaskImpactInfo> masterTaskImpactInfos);

    void SetManagers(MessagesManager messagesManager, RobotManager robotManager,
      MasterTaskImpactContactManager masterManager);

    void SetServices(ContactSearchingService.ContactSearchingService contactSearchingService);

    void SetActivityServerEventHandlers
    (
      EventHandler<CommunicatorMessage> receivedMessage,
      EventHandler<CommunicatorMessage> answerMessage,
      EventHandler<bool> robotStopOrException
    );

    IChatActionCommand InitializeChatActionCommand(IChatCommandArgs args);

    Task<bool> CanRunCommand(IChatCommand command);

    void AddCommandToList(IChatCommand commandToAdd, List<Type> contacts);

    void CreateServiceCommands
    (
      ReactiveCommand<List<MasterTaskImpactInfo>, Unit> updateTaskImpactContactsReactiveCommand
    );

    List<IChatCommand> AllCommands { get; }

    InnerServices Services { get; }

    InnerManagers Managers { get; }

    public bool MasterTasksLoading { get; set; }
  }
}
