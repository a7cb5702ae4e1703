namespace Studio.MasterServer;

/// <summary>The state of the Studio's connection to the master.</summary>
public enum MasterConnectionStatus
{
    Disconnected,
    Connecting,
    Connected
}
