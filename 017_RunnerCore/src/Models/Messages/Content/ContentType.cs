namespace Runner.Core.Models.Messages.Content;

/// <summary>
/// What a piece of message content holds.
/// </summary>
public enum ContentType
{
    /// <summary>Any additional text of a message.</summary>
    Text,

    /// <summary>One log line of a robot launch.</summary>
    RobotLog,

    /// <summary>The stack trace of a robot error.</summary>
    StackTrace
}
