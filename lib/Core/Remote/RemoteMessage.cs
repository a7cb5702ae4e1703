namespace BR.Remote.Commands
{
    /// <summary>
    /// One command sent to the agent in a remote session, or the agent's reply to it. The reply
    /// repeats the command's fields and fills <see cref="Result"/> or <see cref="Error"/>.
    /// </summary>
    public class RemoteMessage
    {
        /// <summary>The message format version, such as "3.0".</summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// The type of the provider that runs the command in the remote session, as
        /// "Full.Type.Name, AssemblyName".
        /// </summary>
        public string Provider { get; set; } = string.Empty;

        /// <summary>The command to run, one of <see cref="RemoteCommands"/>.</summary>
        public string Command { get; set; } = string.Empty;

        /// <summary>The command's argument as JSON text.</summary>
        public string? Argument { get; set; }

        /// <summary>The command's result as JSON text; "null" when the provider returned null.</summary>
        public string? Result { get; set; }

        /// <summary>Why the command failed; null when it succeeded.</summary>
        public string? Error { get; set; }
    }

    /// <summary>The commands a remote agent runs.</summary>
    public static class RemoteCommands
    {
        /// <summary>
        /// Calls the provider's SelectElementAsync with the argument, an ElementSelectorOptions; the
        /// result is a VisualElementData, or null when the user cancelled.
        /// </summary>
        public const string SelectElement = "SelectElement";

        /// <summary>
        /// Runs a step of the named activity type; the argument holds its option and the JSON of
        /// its property values.
        /// </summary>
        public const string Execute = "Execute";
    }
}
