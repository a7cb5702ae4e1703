/*
 * Holds the fixed answers and the message builders that the action commands send to the chat.
 * Constants cover a missing contact or service. The methods put a task, connection or remote task
 * name, an address, a login, a status, a version, a count or an error text into a sentence. The
 * TaskStatus alias makes TaskStatus mean the Runner's own status type rather than the one in
 * System.Threading.Tasks.
 */
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Models.ChatCommands.ActionCommand;

/// <summary>
/// The Runner's answers to the action commands.
/// </summary>
internal static class ActionCommandTexts
{
    public const string NoTaskContact = "There is no task to run by that name.";
    /// <summary>
    /// The status goes into the parentheses through its ToString, so an enum value shows by its
    /// member name.
    /// </summary>
    public static string CannotStart(string name, TaskStatus status) => $"The task \"{name}\" cannot be started now ({status}).";
    public static string OtherTaskBusy(string name) => $"The robot of \"{name}\" is still running; stop it first.";
    public const string NoRobot = "No robot engine is available to run the task.";
    public static string NoProjectFile(string path) => $"The project file \"{path}\" is not found.";
    public static string NotRunning(string name) => $"The robot of \"{name}\" is not running.";
    public static string StopFailed(string name, string error) => $"The robot of \"{name}\" could not be stopped: {error}";

    public const string NoConnectionContact = "There is no master connection by that name.";
    public const string NoConnectionService = "The master connection service is not available.";
    public static string AlreadyConnected(string name) => $"\"{name}\" is already connected or busy.";
    public static string Connecting(string address) => $"Connecting to the master at {address}";
    public static string Connected(string address, string login) => $"Connected to {address} as {login}.";
    /// <summary>
    /// ConnectCommand picks this text over ConnectFailed only when the connect throws an
    /// HttpRequestException with status 401.
    /// </summary>
    public static string WrongLoginOrPassword(string address, string login) => $"The master at {address} refused the login \"{login}\": wrong login or password.";
    public static string ConnectFailed(string address, string error) => $"Could not connect to {address}: {error}";
    public static string NotConnected(string name) => $"\"{name}\" is not connected.";
    public static string Disconnected(string address) => $"Disconnected from {address}.";
    /// <summary>
    /// A null version prints "unknown". LoadTaskImpactsAsync sends this text for a null master
    /// version and for one older than the remote task API.
    /// </summary>
    public static string NoRemoteTasks(Version? version) => $"The master (API {version?.ToString() ?? "unknown"}) has no remote tasks.";
    public static string TasksLoaded(int count) => $"Tasks of the master loaded: {count}.";
    public static string TasksLoadFailed(string error) => $"The master's tasks could not be loaded: {error}";

    public const string NoImpactContact = "There is no remote task by that name.";
    public static string CannotStartImpact(string name) => $"The remote task \"{name}\" cannot be started now.";
    public static string CannotCancelImpact(string name) => $"The remote task \"{name}\" has no run to cancel.";
    public static string ImpactCallFailed(string name, string error) => $"The master did not take the request for the remote task \"{name}\": {error}";
}
