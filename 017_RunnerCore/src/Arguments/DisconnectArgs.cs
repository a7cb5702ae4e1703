namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of the command to disconnect a master connection contact from its server.
/// </summary>
public class DisconnectArgs : ChatCommandArgs
{
}
