/*
 * Signs out of a connected master on a contact's command. After the checks, the contact is set to
 * Disconnecting while the shared connector signs out, then to NotLogged. The command then raises
 * the disconnected event, sends the environment data to the custom contacts and refreshes the task
 * impact contacts. It ends with a message in the contact's chat.
 */
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Custom;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.Statuses;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Logging;
using Splat;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Leaves the master of a connected master connection contact: the connector signs out, the
/// contact goes idle, the custom contacts are told, and its task impacts can no longer be started.
/// </summary>
public class DisconnectCommand : ChatActionCommandBase<DisconnectArgs>
{
    private static readonly CommandTemplate[] Templates =
    [
        new("disconnect", CommandTemplateType.Word),
        new("отключись", CommandTemplateType.Word),
        new("отключиться", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "disconnect";

    /// <inheritdoc />
    public override async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        MasterConnectionContactViewModel? target =
            FindContact<MasterConnectionContactViewModel>(commandExecutionService, Args.TargetContactGuid);

        await EchoAsync(commandExecutionService, target);
        if (target is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoConnectionContact);
            return;
        }

        // A contact that cannot disconnect gets a plain "not connected" message and nothing
        // changes.
        if (!target.CanDisconnect)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.NotConnected(target.DisplayName));
            return;
        }

        RaiseUserInterfaceStateChanged(false);

        await OnMainThread(() => target.ConnectionStatus = ConnectionStatus.Disconnecting);
        // If there is no connection service or no connector, nothing is called, but the contact
        // still goes to NotLogged below.
        Locator.Current.GetService<IRunnerConnectionsService>()?.MasterConnector?.Disconnect();
        await OnMainThread(() => target.ConnectionStatus = ConnectionStatus.NotLogged);

        // These notifications run on every path that passes the checks, whether or not a connector
        // was actually signed out.
        commandExecutionService.CallDisconnectedFromMasterEvent();
        MessageBus.Current.SendMessage(CustomContactEnvironmentData.GetInstance());
        commandExecutionService.Managers.MasterManager.UpdateMasterTaskImpactContacts();
        // The address comes from the stored contact, so the log and the message name the master
        // even after sign-out.
        RunnerLogger.Info($"Disconnected from master {target.Contact.Address}");
        await SendToContactAsync(commandExecutionService, target, ActionCommandTexts.Disconnected(target.Contact.Address));
    }
}
