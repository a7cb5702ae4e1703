/*
 * Starts a task contact's robot. The checks run in order: the contact exists, it can start, no
 * other task is running, a robot is available, and the project file exists. Each failed check
 * answers in the chat and stops. The command then builds the robot's parameter string and start
 * arguments and waits for the log queue to empty. With the concrete execution service it rewires
 * the activity connection between the robot and the chat. It hands everything to
 * RobotManager.StartRobot, together with whether a master is connected. ApplyAdditionalData lets
 * the caller supply the robot itself.
 */
using Robot.Core;
using Robot.Core.EventArgs;
using Runner.ActivitiesCommunication;
using Runner.Core.Arguments;
using Runner.Core.Managers.RobotManagerData;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Services;
using Runner.Core.Services.CommandExecutionService;
using Runner.Core.ViewModels.Contacts;
using Runner.Core.ViewModels.Contacts.Tasks;
using Splat;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// Starts the robot of a task contact: the project file with the contact's parameters, through
/// the robot manager, with the robot's prompts routed to the chat.
/// </summary>
public class StartTaskCommand : ChatActionCommandBase<StartTaskArgs>
{
    /// <summary>
    /// Whole-word triggers in English and Russian.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("start", CommandTemplateType.Word),
        new("run", CommandTemplateType.Word),
        new("launch", CommandTemplateType.Word),
        new("запусти", CommandTemplateType.Word),
        new("запустить", CommandTemplateType.Word),
        new("запуск", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string Verb => "start";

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

        if (!target.CanStartTask)
        {
            // The refusal names the task's current status, so the user can see why it cannot
            // start.
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.CannotStart(target.DisplayName, target.TaskStatus));
            return;
        }

        // One robot runs at a time: the manager drops the robot of the previous run.
        TaskContactViewModel? busy = commandExecutionService.Services.ContactSearchingService
            .GetAllContacts<TaskContactViewModel>()
            .FirstOrDefault(x => x.CanStopTask);
        // Any task contact that can be stopped counts as busy, and the first one found is named in
        // the answer.
        if (busy is not null)
        {
            await messagesManager.MakeAndSendRunnerMessage(ActionCommandTexts.OtherTaskBusy(busy.DisplayName));
            return;
        }

        // A robot passed in the extra objects wins over the one from the service locator.
        IRobotExtended? robot = Args.RobotExtended ?? Locator.Current.GetService<IRobotExtended>();
        if (robot is null)
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoRobot);
            return;
        }

        string projectFile = target.ProjectFilename;
        // An empty path also fails this check, and the message then shows empty quotes.
        if (string.IsNullOrEmpty(projectFile) || !File.Exists(projectFile))
        {
            await messagesManager.MakeAndSendErrorMessage(ActionCommandTexts.NoProjectFile(projectFile));
            return;
        }

        RaiseUserInterfaceStateChanged(false);

        IParameterService? parameterService = Locator.Current.GetService<IParameterService>();
        // Without a parameter service the robot starts with an empty parameter string.
        string parameters = parameterService is null
            ? string.Empty
            : await parameterService.GetParameterStringForRobotAsync(target.Paths.ContactPath);

        // IsZipped depends only on the extension and ignores case; for example, "Report.ZIP" gives
        // true.
        var robotArgs = new StartRobotEventArgs
        {
            PathToFile = projectFile,
            IsZipped = string.Equals(Path.GetExtension(projectFile), ".zip", StringComparison.OrdinalIgnoreCase),
            Parameters = parameters,
            RobotStartedBy = RobotStartedBy.User
        };

        // The wait finishes before the activity wiring and the start, so logs of the previous run
        // are not mixed with the new one.
        await robotManager.WaitForEmptyLogsQueue();

        CommunicatorActivityServer? activityConnection = null;
        // Activity wiring happens only with the concrete CommandExecutionService. Old robot events
        // are removed only when a communicator server exists.
        if (commandExecutionService is CommandExecutionService concreteService)
        {
            if (CommunicatorActivityServerFactory.GetServer() is not null)
            {
                concreteService.RemoveActivityEvents(robot);
            }

            // Prompts go to the source contact's chat, and to the target's chat when the source is
            // not found.
            ContactViewModel source = commandExecutionService.Services.ContactSearchingService.GetContact(Args.SourceContactGuid) ?? target;
            activityConnection = concreteService.InitializeActivityConnection(target, source);
        }

        bool connectedToMaster = commandExecutionService.Services.ContactSearchingService.GetConnectedContact() is not null;
        await robotManager.StartRobot(target, robotArgs, robot, activityConnection, connectedToMaster);
    }

    /// <summary>Takes the robot from the extra objects.</summary>
    protected override void ApplyAdditionalData(StartTaskArgs args, List<object> additionalData)
    {
        // Takes the first IRobotExtended among the objects, or null when there is none, which
        // makes Execute fall back to the locator.
        args.RobotExtended = additionalData.OfType<IRobotExtended>().FirstOrDefault();
    }
}
