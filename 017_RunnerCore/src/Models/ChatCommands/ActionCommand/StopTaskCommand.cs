/*
 * Stops the running robot of a task contact. It answers "not running" unless the contact can stop
 * and the robot manager holds a robot for this same contact. After UI state is raised it awaits
 * StopRobotAsync, and a failure is logged and reported as an error. On success, with the concrete
 * execution service and a communicator server, it removes the robot's activity events.
 */
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels.Contacts.Tasks;
using Runner.Logging;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Stops the running robot of a task contact through the robot manager, and answers a prompt the
/// robot may still wait on.
/// </summary>
public class StopTaskCommand : ChatActionCommandBase<StopTaskArgs>
{
    private static readonly CommandTemplate[] Templates =
    [
        new("stop", CommandTemplateType.Word),
        new("стоп", CommandTemplateType.Word),
        new("останови", CommandTemplateType.Word),
        new("остановить", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "stop";

    /// <inheritdoc />
    public override async Task Execute(ICommandExecutionService commandExecutionService)
    {
        MessagesManager messagesManager = commandExecutionService.Managers.MessagesManager;
        RobotManager robotManager = commandExecutionService.Managers.RobotManager;
        TaskContactViewModel? target = FindContact<TaskContactViewModel>(commandExecutionService, Args.TargetContactGuid);

        await EchoAsync(commandExecutionService, target);
        if (target is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoTaskContact);
            return;
        }

        // All three must hold. For example, if contact A's robot runs and the stop is asked for
        // contact B, the contact guids differ and B gets "not running".
        if (!target.CanStopTask || robotManager.Robot is null || robotManager.TaskContactViewModel?.ContactGuid != target.ContactGuid)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.NotRunning(target.DisplayName));
            return;
        }

        RaiseUserInterfaceStateChanged(false);

        try
        {
            // If the stop throws, the command returns before the activity events are removed.
            await robotManager.StopRobotAsync();
        }
        catch (Exception exception)
        {
            RunnerLogger.Error(exception.Message);
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.StopFailed(target.DisplayName, exception.Message));
            return;
        }

        // Event removal runs only after a stop that did not throw, and only when both the concrete
        // service and a server exist.
        if (commandExecutionService is CommandExecutionService concreteService
            && CommunicatorActivityServerFactory.GetServer() is not null)
        {
            concreteService.RemoveActivityEvents(robotManager.Robot);
        }
    }
}
