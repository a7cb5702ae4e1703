using System.IO.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Runner.Core.RobotLaunch;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Services;

/// <summary>
/// Keeps each robot launch as a JSON file named by its Guid in the task contact's launches folder.
/// Every change of state is written at once, so the folder tells how the last run ended even
/// after the Runner was closed.
/// </summary>
public sealed class RobotLaunchService : IRobotLaunchService
{
    #region Constants

    private const string LaunchFileExtension = ".json";

    #endregion

    #region Private fields

    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        Formatting = Formatting.Indented,
        Converters = { new StringEnumConverter() }
    };

    private readonly IFileSystem _fileSystem;

    #endregion

    #region Constructor

    public RobotLaunchService(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    #endregion

    #region Public methods

    /// <inheritdoc />
    public IRobotLaunch CreateLaunch() => new RobotLaunchBase(true);

    /// <summary>
    /// Marks the launch running from now.
    /// </summary>
    public IRobotLaunch Start(IRobotLaunch launchToStart, string launchesFolder)
    {
        launchToStart.Start = DateTime.Now;
        return SaveWithStatus(launchToStart, TaskStatus.Running, launchesFolder);
    }

    /// <summary>
    /// Ends the launch as cancelled by the user.
    /// </summary>
    public IRobotLaunch ForceStop(IRobotLaunch launchToStop, string launchesFolder)
        => End(launchToStop, TaskStatus.Canceled, launchesFolder);

    /// <summary>
    /// Ends the launch as completed.
    /// </summary>
    public IRobotLaunch StopWithComplete(IRobotLaunch launchToStop, string launchesFolder)
        => End(launchToStop, TaskStatus.Complete, launchesFolder);

    /// <summary>
    /// Ends the launch as failed.
    /// </summary>
    public IRobotLaunch StopWithFailure(IRobotLaunch launchToStop, string launchesFolder)
        => End(launchToStop, TaskStatus.Failed, launchesFolder);

    /// <summary>
    /// Marks the launch paused while the robot waits for the user.
    /// </summary>
    public IRobotLaunch StartRobotWaiting(IRobotLaunch launchToWait, string launchesFolder)
        => SaveWithStatus(launchToWait, TaskStatus.Paused, launchesFolder);

    /// <summary>
    /// Marks the waiting launch running again.
    /// </summary>
    public IRobotLaunch StopRobotWaiting(IRobotLaunch launchToResume, string launchesFolder)
        => SaveWithStatus(launchToResume, TaskStatus.Running, launchesFolder);

    /// <summary>
    /// The launches saved in the folder, oldest first (by their latest start or end time); a
    /// missing folder gives none and a damaged file is skipped.
    /// </summary>
    public async Task<List<IRobotLaunch>> LoadRobotLaunchesAsync(string launchesFolder)
    {
        var launches = new List<IRobotLaunch>();
        if (string.IsNullOrEmpty(launchesFolder) || !_fileSystem.Directory.Exists(launchesFolder))
        {
            return launches;
        }

        foreach (var launchFilePath in _fileSystem.Directory.EnumerateFiles(launchesFolder, "*" + LaunchFileExtension))
        {
            try
            {
                var launch = JsonConvert.DeserializeObject<RobotLaunchBase>(
                    await _fileSystem.File.ReadAllTextAsync(launchFilePath).ConfigureAwait(false), JsonSettings);
                if (launch is not null)
                {
                    launches.Add(launch);
                }
            }
            catch (JsonException)
            {
                // A file cut short, e.g. by a crash while writing, loses only its own launch.
            }
        }

        return launches.OrderBy(GetLatestTime).ToList();
    }

    /// <summary>
    /// The status of the latest launch in the folder; <see cref="TaskStatus.Ready"/> when there is
    /// none. A launch still running or paused was cut off by the Runner closing. Safe to block on
    /// (contact loading does).
    /// </summary>
    public async Task<TaskStatus> GetLastContactStatusAsync(string launchesFolder)
    {
        var launches = await LoadRobotLaunchesAsync(launchesFolder).ConfigureAwait(false);

        return launches.Count == 0 ? TaskStatus.Ready : launches[^1].Status;
    }

    #endregion

    #region Private methods

    private IRobotLaunch End(IRobotLaunch launch, TaskStatus status, string launchesFolder)
    {
        launch.End = DateTime.Now;
        return SaveWithStatus(launch, status, launchesFolder);
    }

    private IRobotLaunch SaveWithStatus(IRobotLaunch launch, TaskStatus status, string launchesFolder)
    {
        launch.Status = status;

        _fileSystem.Directory.CreateDirectory(launchesFolder);
        _fileSystem.File.WriteAllText(
            _fileSystem.Path.Combine(launchesFolder, launch.Guid + LaunchFileExtension),
            JsonConvert.SerializeObject(launch, JsonSettings));

        return launch;
    }

    /// <summary>
    /// A launch that failed before it started has only an end time.
    /// </summary>
    private static DateTime GetLatestTime(IRobotLaunch launch) => launch.End > launch.Start ? launch.End : launch.Start;

    #endregion
}
