namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to start a remote task (task impact) on the master.
/// </summary>
public class StartTaskImpactArgs : ChatCommandArgs
{
}
