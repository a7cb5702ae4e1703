/*
 * Declares creating robot launches and moving them between states: start, force stop, complete,
 * fail, and begin or end waiting. Each transition takes a launch and a launches folder and returns
 * a launch. The same folder is read to load launches and the last status.
 */
using Runner.Core.RobotLaunch;
using Runner.Core.Statuses;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Services
{
  public interface IRobotLaunchService
  {
    IRobotLaunch CreateLaunch();

    IRobotLaunch ForceStop(IRobotLaunch launchToStop, string launchesFolder);

    IRobotLaunch Start(IRobotLaunch launchToStart, string launchesFolder);

    IRobotLaunch StopWithComplete(IRobotLaunch launchToStop, string launchesFolder);

    IRobotLaunch StopWithFailure(IRobotLaunch launchToStop, string launchesFolder);

    IRobotLaunch StartRobotWaiting(IRobotLaunch launchToWait, string launchesFolder);

    IRobotLaunch StopRobotWaiting(IRobotLaunch launchToResume, string launchesFolder);

    Task<List<IRobotLaunch>> LoadRobotLaunchesAsync(string launchesFolder);

    Task<TaskStatus> GetLastContactStatusAsync(string launchesFolder);
  }
}
