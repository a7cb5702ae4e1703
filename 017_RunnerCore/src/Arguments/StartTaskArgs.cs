using Robot.Core;

namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to start the robot of a task contact.
/// </summary>
public class StartTaskArgs : ChatCommandArgs
{
    /// <summary>The robot that runs the project; null means the one registered in the locator.</summary>
    public IRobotExtended? RobotExtended { get; set; }
}
