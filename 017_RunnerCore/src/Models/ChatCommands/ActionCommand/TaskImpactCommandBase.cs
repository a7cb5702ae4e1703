using BR.Master.Tasks;
using EvvivioRpa.MasterConnection.MasterConnectors;
using Runner.Core.Arguments;
using Runner.Core.Contacts.Impacts;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels.Contacts.Impacts;
using Runner.Logging;
using Splat;
using static Runner.Core.Extensions.MainThread;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Common part of the commands that ask the connected master for something about a remote task
/// (task impact): the checks, the call, and the task's new status, which the impact contact
/// manager then tells in the task's chat.
/// </summary>
public abstract class TaskImpactCommandBase<TArgs> : ChatActionCommandBase<TArgs>
    where TArgs : ChatCommandArgs, new()
{
    /// <inheritdoc />
    public override async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        MasterTaskImpactContactViewModel? target =
            FindContact<MasterTaskImpactContactViewModel>(commandExecutionService, Args.TargetContactGuid);

        await EchoAsync(commandExecutionService, target);
        if (target is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoImpactContact);
            return;
        }

        if (!CanAct(target))
        {
            await messagesManager.MakeAndSendRunnerMessage(CannotAct(target.DisplayName));
            return;
        }

        MasterConnector? connector = Locator.Current.GetService<IRunnerConnectionsService>()?.MasterConnector;
        if (connector?.MasterVersion is null)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.NotConnected(target.DisplayName));
            return;
        }

        RaiseUserInterfaceStateChanged(false);
        try
        {
            GetTaskListResponse task = await CallMasterAsync(connector.MasterApi, target.Contact.IdInMaster);
            await OnMainThread(() => target.Contact.MasterTaskImpactStatus = MasterTaskImpactInfo.StatusOf(task.Status));
        }
        catch (Exception exception)
        {
            RunnerLogger.Error(exception.Message);
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.ImpactCallFailed(target.DisplayName, exception.Message));
        }
    }

    /// <summary>Whether the command can act on the task now.</summary>
    protected abstract bool CanAct(MasterTaskImpactContactViewModel target);

    /// <summary>The answer when it can't.</summary>
    protected abstract string CannotAct(string name);

    /// <summary>The master's call; gives the task with its new status.</summary>
    protected abstract Task<GetTaskListResponse> CallMasterAsync(MasterApi masterApi, long taskId);
}
