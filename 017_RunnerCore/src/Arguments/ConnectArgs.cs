namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to connect a master connection contact to its server.
/// </summary>
public class ConnectArgs : ChatCommandArgs
{
}
