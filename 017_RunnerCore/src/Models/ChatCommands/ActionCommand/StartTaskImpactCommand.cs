using BR.Master.Tasks;
using EvvivioRpa.MasterConnection.MasterConnectors;
using Runner.Core.Arguments;
using Runner.Core.ViewModels.Contacts.Impacts;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Asks the master to run a remote task (task impact) of a connected master connection. The task's chat is told
/// of each status change by the impact contact manager.
/// </summary>
public class StartTaskImpactCommand : TaskImpactCommandBase<StartTaskImpactArgs>
{
    private static readonly CommandTemplate[] Templates =
    [
        new("start", CommandTemplateType.Word),
        new("run", CommandTemplateType.Word),
        new("запусти", CommandTemplateType.Word),
        new("запуск", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "start";

    /// <inheritdoc />
    protected override bool CanAct(MasterTaskImpactContactViewModel target) => target.CanStartTask;

    /// <inheritdoc />
    protected override string CannotAct(string name) => ActionCommandTexts.CannotStartImpact(name);

    /// <inheritdoc />
    protected override Task<GetTaskListResponse> CallMasterAsync(MasterApi masterApi, long taskId) => masterApi.StartTaskAsync(taskId);
}
