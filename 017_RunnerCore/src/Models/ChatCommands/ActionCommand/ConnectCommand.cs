/*
 * Signs a master connection contact in to its master. It checks the contact, the connection
 * service and the stored password, and only then changes any status. It marks every other live
 * connection as logged out, builds a new connector with the login and password, and connects. A
 * failure puts the target back to NotLogged and reports in the contact's chat. On success the
 * status goes Establishing, then Connected. The command then raises the connected event, notifies
 * the custom contacts, refreshes the impact contacts and hands over to
 * LoadTasksCommand.LoadTaskImpactsAsync to fetch the remote tasks.
 */
using System.Net;
using ReactiveUI;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Custom;
using Runner.Core.Localization;
using Runner.Core.Models.Messages;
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
/// Connects a master connection contact to its master: signs in with the stored login and
/// password (the contact's own chat tells how it goes), drops the task impacts the new
/// connection does not keep, tells the custom contacts and loads the master's remote tasks. The
/// Runner holds one master connection at a time.
/// </summary>
public class ConnectCommand : ChatActionCommandBase<ConnectArgs>
{
    /// <summary>
    /// Whole-word triggers in English and Russian.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("connect", CommandTemplateType.Word),
        new("подключись", CommandTemplateType.Word),
        new("подключиться", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "connect";

    /// <inheritdoc />
    public override async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        MasterConnectionContactViewModel? target =
            FindContact<MasterConnectionContactViewModel>(commandExecutionService, Args.TargetContactGuid);

        // The echo is sent before the null check, so it goes out even when the contact is not
        // found.
        await EchoAsync(commandExecutionService, target);
        if (target is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoConnectionContact);
            return;
        }

        // A contact that cannot connect gets a plain Runner message, not an error.
        if (!target.CanConnect)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.AlreadyConnected(target.DisplayName));
            return;
        }

        IRunnerConnectionsService? connections = Locator.Current.GetService<IRunnerConnectionsService>();
        if (connections is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoConnectionService);
            return;
        }

        // A null password stops the command before any status or UI state changes, and reports the
        // resource error text.
        string? password = target.Contact.GetPassword();
        if (password is null)
        {
            await messagesManager.MakeAndSendErrorMessage(Resources.MainWindowViewModel_ConnectionPasswordError);
            return;
        }

        RaiseUserInterfaceStateChanged(false);

        string address = target.Contact.Address;
        string login = target.Contact.Login;

        // The connection service keeps one connector, so another connected master is left.
        List<MasterConnectionContactViewModel> others = commandExecutionService.Services.ContactSearchingService
            .GetAllContacts<MasterConnectionContactViewModel>()
            .Where(x => x != target && x.ConnectionStatus != ConnectionStatus.NotLogged && x.ConnectionStatus != ConnectionStatus.NotLoaded)
            .ToList();
        // The status changes for the other connections and the target run together on the main
        // thread, because they are view-model properties.
        await OnMainThread(() =>
        {
            foreach (MasterConnectionContactViewModel other in others)
            {
                other.ConnectionStatus = ConnectionStatus.NotLogged;
            }

            target.ConnectionStatus = ConnectionStatus.Connecting;
        });
        await SendToContactAsync(commandExecutionService, target, ActionCommandTexts.Connecting(address));

        try
        {
            // The connector is replaced before ConnectAsync. An exception from either call goes to
            // the catch below.
            connections.CreateMasterConnector(address, login, password);
            await connections.MasterConnector.ConnectAsync();
        }
        catch (Exception exception)
        {
            RunnerLogger.Error(exception.Message);
            await OnMainThread(() => target.ConnectionStatus = ConnectionStatus.NotLogged);
            // An HTTP 401 becomes the wrong-login text, and any other failure shows the exception
            // message. The other connections stay NotLogged after a failure.
            await SendToContactAsync(commandExecutionService, target, exception is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized }
                ? ActionCommandTexts.WrongLoginOrPassword(address, login)
                : ActionCommandTexts.ConnectFailed(address, exception.Message), MessageType.Error);
            return;
        }

        // Establishing lasts while the impacts of the old connection are hidden. Connected is set
        // only after that step is done.
        await OnMainThread(() => target.ConnectionStatus = ConnectionStatus.Establishing);
        await commandExecutionService.Managers.MasterManager.HideMasterTaskImpactContactsAsync();
        await OnMainThread(() => target.ConnectionStatus = ConnectionStatus.Connected);

        // The connected event, the environment message to the custom contacts and the impact
        // update follow the Connected status. This is the same order DisconnectCommand uses.
        commandExecutionService.CallConnectedToMasterEvent(address, login);
        MessageBus.Current.SendMessage(CustomContactEnvironmentData.GetInstance());
        commandExecutionService.Managers.MasterManager.UpdateMasterTaskImpactContacts();
        RunnerLogger.Info($"Connected to master {address}");
        await SendToContactAsync(commandExecutionService, target, ActionCommandTexts.Connected(address, login));

        // Task loading reports its own failures in the chat and does not throw, so the connect
        // counts as done even if the tasks fail to load.
        await LoadTasksCommand.LoadTaskImpactsAsync(commandExecutionService, target, connections.MasterConnector);
    }
}
