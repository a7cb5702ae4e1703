using BR.Master;
using Runner.Core.Services;

namespace Runner.Core.Models.Connections;

/// <summary>
/// The master connection that the activities of a robot run by the Runner use: the Runner's own
/// connection to the master, while there is one.
/// </summary>
public class RunnerActivitiesConnection(IRunnerConnectionsService runnerConnectionsService) : IMasterConnection
{
    public IRunnerConnectionsService RunnerConnectionsService { get; } = runnerConnectionsService;
}
