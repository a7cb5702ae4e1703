namespace Runner.Core.InterfaceOptions;

/// <summary>
/// The state of the window's user interface that a running command asks for.
/// </summary>
public class UserInterfaceOptions : EventArgs
{
    public UserInterfaceOptions(bool areVisibleCommands)
    {
        AreVisibleCommands = areVisibleCommands;
    }

    /// <summary>Whether the commands panel is to be shown (true) or hidden (false).</summary>
    public bool AreVisibleCommands { get; }
}
