using BR.Master.Tasks;
using EvvivioRpa.MasterConnection.MasterConnectors;
using Runner.Core.Arguments;
using Runner.Core.ViewModels.Contacts.Impacts;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Asks the master to cancel the waiting or running run of a remote task (task impact). The task's chat is told
/// of each status change by the impact contact manager.
/// </summary>
public class CancelTaskImpactCommand : TaskImpactCommandBase<CancelTaskImpactArgs>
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
    protected override bool CanAct(MasterTaskImpactContactViewModel target) => target.CanCancelTask;

    /// <inheritdoc />
    protected override string CannotAct(string name) => ActionCommandTexts.CannotCancelImpact(name);

    /// <inheritdoc />
    protected override Task<GetTaskListResponse> CallMasterAsync(MasterApi masterApi, long taskId) => masterApi.CancelTaskAsync(taskId);
}
