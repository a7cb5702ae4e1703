namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to stop the robot of a task contact.
/// </summary>
public class StopTaskArgs : ChatCommandArgs
{
}
