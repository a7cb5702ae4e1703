using Runner.Core.Arguments;
using Runner.Core.Localization;

namespace Runner.Core.Builders;

/// <summary>
/// Texts of the Runner's chat messages, in the language of the current UI culture.
/// </summary>
public static class ChatMessageBuilder
{
    /// <summary>Said before a new run waits for the previous run's logs to be written.</summary>
    public static string FinishingRecordingPreviousLaunchLogs() => Resources.ChatMessageBuilder_FinishingRecordingPreviousLaunchLogs;

    /// <summary>Said when the previous run's logs are all written.</summary>
    public static string FinishedRecordingLogs() => Resources.ChatMessageBuilder_FinishedRecordingLogs;

    /// <summary>Said when this computer has no licence to run robots.</summary>
    public static string LicenseError() => Resources.ChatMessageBuilder_LicenseError;

    /// <summary>Said when the project's parameters have an error, so it cannot run.</summary>
    public static string ParameterHasError() => Resources.ChatMessageBuilder_ParameterHasError;

    /// <summary>Said when tasks are asked for while an earlier load of tasks is still running.</summary>
    public static string TasksAreStillLoading() => Resources.ChatMessageBuilder_TasksAreStillLoading;

    /// <summary>Said when the robot of the named contact stopped with an error.</summary>
    public static string RobotException(string robotName) => string.Format(Resources.ChatMessageBuilder_RobotException, robotName);

    /// <summary>The plain text of a command on a chat's messages.</summary>
    public static string Plain(DialogMessagesArgs args)
    {
        ArgumentNullException.ThrowIfNull(args);

        return args.Command switch
        {
            DialogMessagesArgsCommands.ClearDialogHistory => Resources.ChatMessageBuilder_ClearDialogHistory,
            _ => args.Command.ToString()
        };
    }
}
