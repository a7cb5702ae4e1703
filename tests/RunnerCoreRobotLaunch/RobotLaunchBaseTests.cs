/*
 * Checks that a RobotLaunchBase written to JSON with Newtonsoft and read back keeps its Guid,
 * status and UTC times.
 */
using Newtonsoft.Json;
using Runner.Core.RobotLaunch;

namespace Tests.RunnerCoreRobotLaunch;

public class RobotLaunchBaseTests
{
    [Fact]
    public void LaunchWrittenAndReadBack_KeepsGuidStatusAndTimes()
    {
        var launch = new RobotLaunchBase(true)
        {
            Status = TaskStatus.Complete,
            Start = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc),
            End = new DateTime(2026, 3, 1, 10, 5, 30, DateTimeKind.Utc)
        };

        var read = JsonConvert.DeserializeObject<RobotLaunchBase>(JsonConvert.SerializeObject(launch))!;

        Assert.Equal(launch.Guid, read.Guid);
        Assert.Equal(TaskStatus.Complete, read.Status);
        Assert.Equal(launch.Start, read.Start);
        Assert.Equal(launch.End, read.End);
        // The object read back has New false even though the written one was constructed with
        // true.
        Assert.False(read.New);
    }
}
