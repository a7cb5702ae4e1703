/*
 * Runs one robot launch at a time for a task contact and turns the robot's lifecycle events into
 * contact status changes, launch records and chat messages. StartRobot creates a launch record and
 * a per-launch message queue, replaces the previous robot, settles the competitive license and
 * reports which case applied, and sends a notice when the project needs migration. It then hooks
 * the robot's events and starts it. The start handler begins draining the queue and sets
 * _isStartMessageAppeared. The stop, exception and finish handlers wait for that flag so their
 * closing message follows the start message, reset it, and then detach. WaitForEmptyLogsQueue lets
 * a caller hold off until the previous launch's queued logs are written.
 */
using System.IO.Abstractions;

using BR.Migrations.Core;
using BR.Migrations.Core.Data;
using BR.IO.Compression;
using Newtonsoft.Json;

using Robot.Core;
using Robot.Core.EventArgs;

using Runner.ActivitiesCommunication;
using Runner.Core.Builders;
using Runner.Core.Localization;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.Models.Messages.MessagesManagement.MessagesQueue;
using Runner.Core.Services;
using Runner.Core.ViewModels.Contacts.Tasks;
using Evvivio.Common.Extensions;
using Runner.Logging;
using Splat;

namespace Runner.Core.Managers.RobotManagerData;

public class RobotManager
{
    /// <summary>
    /// Milliseconds between checks while the stop, exception and finish handlers wait for
    /// Robot_OnStart to set _isStartMessageAppeared.
    /// </summary>
    private static readonly int RobotStartMessageAppearedCheckDelay = 50;
    /// <summary>
    /// Milliseconds between checks of RobotMessagesQueueIsBusy in WaitForEmptyLogsQueue.
    /// </summary>
    private static readonly int RobotQueueBusyCheckInterval = 100;
    /// <summary>
    /// Extra pause in milliseconds after a busy queue has drained, before WaitForEmptyLogsQueue
    /// returns.
    /// </summary>
    private static readonly int RobotEmptyQueueInterval = 300;

    /// <summary>
    /// Created here rather than injected, and used only by ShowMigrationMessage for archive
    /// extraction and temp-folder cleanup.
    /// </summary>
    private readonly IFileSystem _fileSystem = new FileSystem();
    private readonly ILicenseService _licenseService;
    private readonly IRobotLaunchService _robotLaunchService;
    private readonly MessagesManager _messagesManager;

    /// <summary>
    /// Replaced on every StartRobot call; it stays null until the first start, which
    /// RobotMessagesQueueIsBusy treats as not busy.
    /// </summary>
    private RobotMessagesQueue _messagesQueue;
    /// <summary>
    /// Set to true by Robot_OnStart and reset to false by whichever closing handler consumes it, so
    /// each launch's closing message waits for that launch's start.
    /// </summary>
    private bool _isStartMessageAppeared;

    public RobotManager(IRobotLaunchService robotLaunchService, 
                        MessagesManager messagesManager)
    {
        _robotLaunchService = robotLaunchService;
        _messagesManager = messagesManager;
        // Resolved from the Splat locator rather than the constructor, so it may be null; every
        // license step below is skipped in that case.
        _licenseService = Locator.Current.GetService<ILicenseService>();
    }

    /// <summary>
    /// Reports the current queue's DequeueEnabled flag, or false before any launch has created a
    /// queue.
    /// </summary>
    public bool RobotMessagesQueueIsBusy
    {
        get
        {
            if (_messagesQueue is null)
            {
                return false;
            }

            return _messagesQueue.DequeueEnabled;
        }
    }

    public IRobotExtended Robot { get; private set; }

    public TaskContactViewModel TaskContactViewModel { get; private set; }

    /// <summary>
    /// If the queue is idle on entry, this returns at once without sending anything; otherwise it
    /// announces the wait, polls every 100 ms until the queue is idle, announces completion and
    /// pauses 300 ms more.
    /// </summary>
    public async Task WaitForEmptyLogsQueue()
    {
        // Makes sure the "finished" message is sent only when the matching "finishing" message was
        // sent.
        bool queueWasBusy = false;

        if (RobotMessagesQueueIsBusy)
        {
            await _messagesManager.MakeAndSendRunnerMessage(ChatMessageBuilder.FinishingRecordingPreviousLaunchLogs());
            queueWasBusy = true;
        }

        while (RobotMessagesQueueIsBusy)
        {
            await Task.Delay(RobotQueueBusyCheckInterval);
        }

        if (queueWasBusy)
        {
            await _messagesManager.MakeAndSendRunnerMessage(ChatMessageBuilder.FinishedRecordingLogs());
            await Task.Delay(RobotEmptyQueueInterval);
        }
    }

    /// <summary>
    /// Returns without changing any state when robot or taskContactViewModel is null. Steps run
    /// before the try block, including the license lookup and the migration check, are not covered
    /// by its catch; only failures in entry point resolution, the parameters message and StartAsync
    /// mark the launch failed.
    /// </summary>
    public async Task StartRobot(TaskContactViewModel taskContactViewModel,
                                 StartRobotEventArgs robotArgs,
                                 IRobotExtended robot,
                                 CommunicatorActivityServer activityConnection = null,
                                 bool connectedToMaster = false)
    {
        RunnerLogger.Info("Trying to start robot by manager");

        if (robot is null || taskContactViewModel is null)
        {
            RunnerLogger.Info("Couldn't start robot by manager cause robot or taskContactViewModel was null");
            return;
        }
        TaskContactViewModel = taskContactViewModel;

        // The launch is appended to the contact's Launches, and every event handler later finds it
        // again through Launches.Last().
        var robotLaunch = _robotLaunchService.CreateLaunch();
        TaskContactViewModel.Contact.Launches.Add(robotLaunch);
        // Each launch gets a fresh queue tied to its Guid, so logs from an earlier launch are not
        // mixed into this one.
        _messagesQueue = new RobotMessagesQueue(robotLaunch.Guid,
                                                _messagesManager,
                                                taskContactViewModel.DisplayName);

        if (Robot is not null)
        {
            // The previous robot is disposed before the new one is stored.
            Robot.Dispose();
        }
        Robot = robot;

        if (_licenseService is not null)
        {
            // Clears any earlier license so the robot does not keep it when the lookup below
            // returns nothing.
            Robot.SetCompetitiveLicense("");
            string competitiveLicenseString = await _licenseService.GetLicense(taskContactViewModel.Contact);
            if (!string.IsNullOrEmpty(competitiveLicenseString))
            {
                // Every call to MakeAndSendLicenseMessage passes exactly one true flag, and its
                // position tells which case applied: a competitive license found here, a local
                // license, a master connection, or none of these.
                await _messagesManager.MakeAndSendLicenseMessage(TaskContactViewModel.DisplayName, 
                                                                 false,
                                                                 false,
                                                                 true,
                                                                 false);

                Robot.SetCompetitiveLicense(competitiveLicenseString);
            }
            else
            {
                if (_licenseService.HaveLocalLicense)
                {
                    await _messagesManager.MakeAndSendLicenseMessage(TaskContactViewModel.DisplayName,
                                                                     false,
                                                                     true,
                                                                     false,
                                                                     false);
                }
                else if (_licenseService.MasterConnected)
                {
                    await _messagesManager.MakeAndSendLicenseMessage(TaskContactViewModel.DisplayName,
                                                                     false,
                                                                     false,
                                                                     false,
                                                                     true);
                }
                else
                {
                    await _messagesManager.MakeAndSendLicenseMessage(TaskContactViewModel.DisplayName,
                                                                     true,
                                                                     false,
                                                                     false,
                                                                     false);
                }
            }
        }

        // Runs before the robot starts, and its only effect is an optional chat notice.
        await ShowMigrationMessage(robotArgs);
        if (connectedToMaster)
        {
            var runnerConnectionsService = Locator.Current.GetService<IRunnerConnectionsService>();
            // Passes the connected master's version to the robot; this only happens when the
            // caller says it is connected to a master.
            Robot.SetMasterVersion(runnerConnectionsService.MasterConnector.MasterVersion);
        }

        if (activityConnection is not null)
        {
            // Tags the activity server with this launch's Guid before its handlers are attached to
            // the robot's stop and exception events.
            activityConnection.LaunchId = robotLaunch.Guid;

            Robot.OnStop += activityConnection.Robot_OnStop;
            Robot.OnRobotException += activityConnection.Robot_OnException;
        }

        if(_licenseService is not null) 
        {
           // The license is released on any of the three terminal events. These lambdas are
           // anonymous, so UnsubscribeFromRobot does not remove them; they stay on this robot
           // instance until it is replaced and disposed.
           Robot.OnFinish += async (s, e) => await _licenseService.ReleaseLicense(taskContactViewModel.Contact);
           Robot.OnStop += async (s, e) => await _licenseService.ReleaseLicense(taskContactViewModel.Contact);
           Robot.OnRobotException += async (s, e) => await _licenseService.ReleaseLicense(taskContactViewModel.Contact);
        }

        // Handlers are attached before StartAsync so the robot's first events reach them.
        SubscribeToRobot();

        try
        {
            if (string.IsNullOrWhiteSpace(robotArgs.EntryPoint))
            {
                // An entry point missing from the arguments is resolved from the robot file, and
                // the args object is updated in place.
                robotArgs.EntryPoint = EntryPointExtractor.ExtractEntryPoint(
                    robotArgs.PathToFile, robotArgs.IsZipped, robotArgs.RobotStartedBy);
            }

            // An empty parameter object "{}" is treated as having no parameters, so no parameters
            // message is sent.
            if (!string.IsNullOrEmpty(robotArgs.Parameters) && robotArgs.Parameters != "{}")
            {
                await _messagesManager.MakeAndSendParametersMessage(robotArgs.Parameters, robotLaunch.Guid);
            }

            // ConfigureAwait(false) lets the rest of this method continue on a thread-pool thread
            // instead of the caller's context.
            await Robot.StartAsync(robotArgs.PathToFile,
                                   robotArgs.EntryPoint,
                                   robotArgs.Parameters,
                                   true,
                                   robotArgs.IsZipped,
                                   robotArgs.RobotStartedBy)
                       .ConfigureAwait(false);

        }
        catch (Exception ex)
        {
            TaskContactViewModel.Contact.SetFailedStatus();

            _robotLaunchService.StopWithFailure(robotLaunch, TaskContactViewModel.Paths.LaunchesFolder);

            string exceptionMessage = ex.Message;
            // An InvalidDataException is reported with the localized corrupted-NuGet-repository
            // text; any other exception is reported with its own Message.
            if (ex is InvalidDataException)
            {
                exceptionMessage = Resources.RobotManager_NuGetRepositoryIsCorrupted_ErrorMessage;
            }
            await _messagesManager.MakeAndSendStartRobotExceptionMessage(TaskContactViewModel.DisplayName,
                                                                         exceptionMessage);
            // Detaches this manager's handlers so later events from the failed robot do not touch
            // the launch again.
            UnsubscribeFromRobot();

            if(_licenseService is not null) 
            {
                await _licenseService.ReleaseLicense(taskContactViewModel.Contact);
            }
        }
    }

    /// <summary>
    /// Needs a prior StartRobot call, because Robot is dereferenced without a null check.
    /// </summary>
    public async Task StopRobotAsync()
    {
        await Robot.StopAsync(true);
        RunnerLogger.Info("Robot stopped by user");
    }

    private void SubscribeToRobot()
    {
        Robot.OnStart += Robot_OnStart;
        Robot.OnStop += Robot_OnStop;
        Robot.OnLocalLog += Robot_OnLocalLog;
        Robot.OnConnectionLog += Robot_OnConnectionLog;
        Robot.OnRobotException += Robot_OnRobotException;
        Robot.OnFinish += Robot_OnFinish;
    }

    /// <summary>
    /// The null check covers a failure path where no robot has been stored.
    /// </summary>
    private void UnsubscribeFromRobot()
    {
        if (Robot is not null)
        {
            Robot.OnStart -= Robot_OnStart;
            Robot.OnStop -= Robot_OnStop;
            Robot.OnLocalLog -= Robot_OnLocalLog;
            Robot.OnConnectionLog -= Robot_OnConnectionLog;
            Robot.OnRobotException -= Robot_OnRobotException;
            Robot.OnFinish -= Robot_OnFinish;
        }
    }

    /// <summary>
    /// Marks the contact running, stamps both launch times, starts the last launch record and
    /// announces it, and sets the start flag last so waiting handlers go on only after this work is
    /// done.
    /// </summary>
    private void Robot_OnStart(object sender, DataReceivedEventArgs e)
    {
        TaskContactViewModel.Contact.SetRunningStatus();
        TaskContactViewModel.Contact.LastLaunchDateTime = DateTime.Now;
        TaskContactViewModel.LastLaunchDateTime = DateTime.Now;

        // Dequeuing runs on the thread pool and is not awaited, so the handler returns while logs
        // keep draining.
        Task.Run(_messagesQueue.StartDequeueMessages);

        var launch = _robotLaunchService.Start(TaskContactViewModel.Contact.Launches.Last(), 
                                         TaskContactViewModel.Paths.LaunchesFolder);
        // The start message is sent without waiting for it to finish.
        _ = _messagesManager.MakeAndSendMessageOnStartRobot(TaskContactViewModel.DisplayName, 
                                                            launch.Guid);

        _isStartMessageAppeared = true;
    }

    /// <summary>
    /// Cancels the contact and force-stops the last launch at once, but waits for the start flag
    /// before sending the stop message and closing the queue.
    /// </summary>
    private async void Robot_OnStop(object sender, DataReceivedEventArgs e)
    {
        TaskContactViewModel.Contact.SetCanceledStatus();

        var robotLaunch = _robotLaunchService.ForceStop(TaskContactViewModel.Contact.Launches.Last(),
                                                        TaskContactViewModel.Paths.LaunchesFolder);

        while(!_isStartMessageAppeared)
        {
            await Task.Delay(RobotStartMessageAppearedCheckDelay);
        }
        // Reset so the next launch's closing handler waits for that launch's own start.
        _isStartMessageAppeared = false;

        await _messagesManager.MakeAndSendMessageOnStopRobot(TaskContactViewModel.DisplayName, 
                                                             robotLaunch.Guid);
        // Here the stop message is sent before dequeuing finishes; Robot_OnFinish does these two
        // steps in the opposite order.
        await _messagesQueue.FinishDequeueMessages();

        UnsubscribeFromRobot();
    }

    private void Robot_OnConnectionLog(object sender, LogRobotEventArgs e)
    {
        // Connection logs are queued only when the contact asks for robot steps in its history;
        // local logs are always queued.
        if (TaskContactViewModel.Contact.WriteRobotStepsToHistory)
        {
            _messagesQueue.Enqueue(e.Message);
        }
    }

    private void Robot_OnLocalLog(object sender, LogRobotEventArgs e)
    {
        _messagesQueue.Enqueue(e.Message);
    }

    /// <summary>
    /// Marks the contact failed and records the last launch as stopped with failure. It then builds
    /// the message parts and waits for the start flag before sending the exception message and
    /// closing the queue.
    /// </summary>
    private async void Robot_OnRobotException(object sender, LogRobotEventArgs e)
    {
        TaskContactViewModel.Contact.SetFailedStatus();

        var robotLauch = _robotLaunchService.StopWithFailure(TaskContactViewModel.Contact.Launches.Last(), 
                                                             TaskContactViewModel.Paths.LaunchesFolder);

        string exMessage = string.Empty;
        string stackTrace = string.Empty;
        string runnerMessage = ChatMessageBuilder.RobotException(TaskContactViewModel.DisplayName);

        if (sender != null)
        {
            // The error text comes only from a RobotCoreExecutor sender; for any other sender, or
            // a null one, it stays empty.
            if (sender is RobotCoreExecutor robot) exMessage = robot.ErrorMessage;
        }

        if (e != null && e.Message != null)
        {
            // The event's message is passed on as the stack trace; it stays empty when e or its
            // message is null.
            stackTrace = e.Message;
        }

        while (!_isStartMessageAppeared)
        {
            await Task.Delay(RobotStartMessageAppearedCheckDelay);
        }
        _isStartMessageAppeared = false;

        await _messagesManager.MakeAndSendRobotExecutionExceptionMessage(runnerMessage, 
                                                                         exMessage, 
                                                                         stackTrace,
                                                                         robotLauch.Guid);
        RunnerLogger.Error(runnerMessage);
        RunnerLogger.Error(exMessage);
        
        await _messagesQueue.FinishDequeueMessages();

        UnsubscribeFromRobot();
    }

    /// <summary>
    /// Marks the contact complete and closes the last launch as completed. It finishes dequeuing
    /// before it waits for the start flag and sends the finish message.
    /// </summary>
    private async void Robot_OnFinish(object sender, DataReceivedEventArgs e)
    {
        TaskContactViewModel.Contact.SetCompleteStatus();

        var robotLaunch = _robotLaunchService.StopWithComplete(TaskContactViewModel.Contact.Launches.Last(),
                                                               TaskContactViewModel.Paths.LaunchesFolder);

        await _messagesQueue.FinishDequeueMessages();

        while (!_isStartMessageAppeared)
        {
            await Task.Delay(RobotStartMessageAppearedCheckDelay);
        }
        _isStartMessageAppeared = false;

        await _messagesManager.MakeAndSendMessageOnFinishRobot(TaskContactViewModel.DisplayName, 
                                                               robotLaunch.Guid);

        UnsubscribeFromRobot();
    }

    /// <summary>
    /// A .zip package is extracted to a temporary folder and searched for a project file; any other
    /// path is handed straight to the migrator. A notice is sent only when the migrator says
    /// migration is needed.
    /// </summary>
    private async Task ShowMigrationMessage(StartRobotEventArgs robotArgs)
    {
        var migrator = Locator.Current.GetRequiredService<IMigrator>();

        IMigrationObject migrationObject;

        // GetExtension yields null for a null path, and comparing with == true turns that case
        // into the non-zip branch.
        if (_fileSystem.Path.GetExtension(robotArgs.PathToFile)
                          ?.Equals(".zip", StringComparison.OrdinalIgnoreCase) == true)
        {
            string tempDirectory = null;

            try
            {
                using var fileStream = _fileSystem.File.OpenRead(robotArgs.PathToFile);
                using var archive = new FileArchive(fileStream);
                
                // A new Guid gives each extraction its own folder under the temp path, so two
                // launches do not clash.
                tempDirectory = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), Guid.NewGuid().ToString());
                archive.ExtractToDirectory(tempDirectory);
            
                // Searches all subfolders and takes the first *.pixproj found, in whatever order
                // GetFiles returns them.
                var projectFilePath = _fileSystem.Directory
                                                 .GetFiles(tempDirectory, "*.pixproj", SearchOption.AllDirectories)
                                                 .FirstOrDefault();
                if (string.IsNullOrEmpty(projectFilePath))
                {
                    // A package with no project file is skipped quietly; the finally block still
                    // deletes the extracted folder.
                    return;
                }
            
                migrationObject = await migrator.LoadFromAsync(projectFilePath);
            
                if (migrator.ShouldMigrate(migrationObject))
                {
                    await _messagesManager.MakeAndSendRunnerMessage(
                        Resources.ChatMessage_Migration_Message);
                }

                return;
            }
            finally
            {
                // tempDirectory is still null when opening the file or the archive throws, so in
                // that case there is nothing to delete.
                if (!string.IsNullOrEmpty(tempDirectory))
                {
                    _fileSystem.Directory.Delete(tempDirectory, recursive: true);
                }
            }
        }

        // Reached only for paths that do not end in .zip, because the zip branch always returns.
        migrationObject = await migrator.LoadFromAsync(robotArgs.PathToFile);

        if (migrator.ShouldMigrate(migrationObject))
        {
            await _messagesManager.MakeAndSendRunnerMessage(
                Resources.ChatMessage_Migration_Message);
        }
    }
}
