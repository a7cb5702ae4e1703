namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to cancel a remote task (task impact) on the master.
/// </summary>
public class CancelTaskImpactArgs : ChatCommandArgs
{
}
