using EvvivioRpa.MasterConnection.MasterConnectors;
using Runner.Core.Arguments;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels.Contacts.Impacts;
using Splat;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Asks the master to cancel the waiting or running run of a remote task (task impact). The task's chat is told
/// of each status change by the impact contact manager.
/// </summary>
public class CancelTaskImpactCommand : ChatActionCommandBase<CancelTaskImpactArgs>
{
    private static readonly CommandTemplate[] Templates =
    [
        new("cancel", CommandTemplateType.Word),
        new("stop", CommandTemplateType.Word),
        new("отмени", CommandTemplateType.Word),
        new("отмена", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "cancel";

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

        if (!target.CanCancelTask)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.CannotCancelImpact(target.DisplayName));
            return;
        }

        MasterConnector? connector = Locator.Current.GetService<IRunnerConnectionsService>()?.MasterConnector;
        if (connector?.MasterVersion is null)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.NotConnected(target.DisplayName));
            return;
        }

        RaiseUserInterfaceStateChanged(false);

        // The master API of this build offers no call to cancel a remote task run.
        await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoRemoteTaskCalls);
    }
}
