/*
 * Loads a connected master's remote tasks into task impact contacts. Execute finds the connection
 * contact, falling back to the connected one when the command comes from elsewhere. It checks that
 * the contact can load tasks and that a connector exists, then calls LoadTaskImpactsAsync.
 * ConnectCommand calls the same method after it connects. The method checks the master's API
 * version, marks MasterTasksLoading for the span of the request, maps each remote task to a
 * MasterTaskImpactInfo, and updates the contacts on the main thread. It reports the count or the
 * error in the connection's chat.
 */
using EvvivioRpa.MasterConnection.MasterConnectors;
using MasterApiVersions;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels;
using Runner.Core.ViewModels.Contacts.Connections;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Logging;
using Splat;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Reads the remote tasks of a connected master and has the window bring its task impact
/// contacts up to date with them, with the states of their runs.
/// </summary>
public class LoadTasksCommand : ChatActionCommandBase<LoadTasksArgs>
{
    /// <summary>
    /// Multi-word phrases, so they are CharactersChain templates rather than Word templates.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("load tasks", CommandTemplateType.CharactersChain),
        new("update tasks", CommandTemplateType.CharactersChain),
        new("refresh tasks", CommandTemplateType.CharactersChain),
        new("загрузи задачи", CommandTemplateType.CharactersChain),
        new("обнови задачи", CommandTemplateType.CharactersChain),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "load tasks";

    /// <inheritdoc />
    public override async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;

        // From the Runner contact the command goes to the connected master, if any.
        MasterConnectionContactViewModel? target =
            FindContact<MasterConnectionContactViewModel>(commandExecutionService, Args.TargetContactGuid)
            ?? commandExecutionService.Services.ContactSearchingService.GetConnectedContact();

        await EchoAsync(commandExecutionService, target);
        if (target is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoConnectionContact);
            return;
        }

        // Both are required: the contact must be able to load tasks, and the service must hold a
        // connector. If either is missing, the command answers "not connected".
        MasterConnector? connector = Locator.Current.GetService<IRunnerConnectionsService>()?.MasterConnector;
        if (!target.CanLoadTasks || connector is null)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.NotConnected(target.DisplayName));
            return;
        }

        RaiseUserInterfaceStateChanged(false);
        await LoadTaskImpactsAsync(commandExecutionService, target, connector);
    }

    /// <summary>
    /// Reads the master's remote tasks and passes them on as <see cref="MasterTaskImpactInfo"/> of
    /// the connection; tells the connection's chat how many there are. Masters older than
    /// <see cref="ApiVersions.RemoteTask"/> have none.
    /// </summary>
    internal static async Task LoadTaskImpactsAsync(ICommandExecutionService commandExecutionService,
                                                    MasterConnectionContactViewModel connection,
                                                    MasterConnector connector)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        // If the version is null or below ApiVersions.RemoteTask, the method sends a message and
        // makes no request, and it leaves MasterTasksLoading untouched.
        if (connector.MasterVersion is null || connector.MasterVersion < ApiVersions.RemoteTask)
        {
            await SendToContactAsync(commandExecutionService, connection, ActionCommandTexts.NoRemoteTasks(connector.MasterVersion));
            return;
        }

        // The flag is reset in finally, so it returns to false on success and on failure alike.
        commandExecutionService.MasterTasksLoading = true;
        try
        {
            BR.Master.Tasks.GetTaskListResponse[] tasks = await connector.MasterApi.GetTaskList();
            // Each response becomes an info tied to this connection's guid. A null name becomes an
            // empty string, and the status goes through StatusOf.
            List<MasterTaskImpactInfo> infos = tasks
                .Select(x => new MasterTaskImpactInfo
                {
                    TaskId = x.Id, MasterGuid = connection.ContactGuid, TaskName = x.Name ?? string.Empty,
                    Status = MasterTaskImpactInfo.StatusOf(x.Status)
                })
                .ToList();

            // The contacts there are take their runs' states here; new ones are made with theirs.
            await OnMainThread(() =>
            {
                // Each existing impact contact takes the status of the first info that
                // IsImpactInfoOfContact matches to it. Contacts with no match keep the status they
                // had.
                foreach (MasterTaskImpactContactViewModel impact in commandExecutionService.Services.ContactSearchingService
                             .GetAllContacts<MasterTaskImpactContactViewModel>())
                {
                    if (infos.FirstOrDefault(x => MainWindowViewModel.IsImpactInfoOfContact(x, impact.Contact)) is { } info)
                    {
                        impact.Contact.MasterTaskImpactStatus = info.Status;
                    }
                }

                // The contact list is updated only after the statuses are copied, inside the same
                // main-thread call.
                commandExecutionService.UpdateTaskImpactContacts(infos);
            });
            // For example, three tasks from the master send "Tasks of the master loaded: 3."
            await SendToContactAsync(commandExecutionService, connection, ActionCommandTexts.TasksLoaded(infos.Count));
        }
        catch (Exception exception)
        {
            // A failure of the request or of the contact update is logged and reported in the
            // connection's chat, not rethrown to ConnectCommand or Execute.
            RunnerLogger.Error(exception.Message);
            await SendToContactAsync(commandExecutionService, connection, ActionCommandTexts.TasksLoadFailed(exception.Message), MessageType.Error);
        }
        finally
        {
            commandExecutionService.MasterTasksLoading = false;
        }
    }
}
