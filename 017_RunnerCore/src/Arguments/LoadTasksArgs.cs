namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to load the remote tasks of a connected master.
/// </summary>
public class LoadTasksArgs : ChatCommandArgs
{
}
