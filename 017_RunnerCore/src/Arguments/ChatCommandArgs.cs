namespace Runner.Core.Arguments;

/// <summary>
/// Common part of the action command arguments.
/// </summary>
public abstract class ChatCommandArgs : IChatCommandArgs
{
    /// <inheritdoc />
    public string? MessageForChat { get; set; }

    /// <inheritdoc />
    public Guid SourceContactGuid { get; set; }

    /// <inheritdoc />
    public Guid TargetContactGuid { get; set; }

    /// <inheritdoc />
    public string? ContactPath { get; set; }

    /// <summary>The message for the chat; null when it is blank.</summary>
    public string? ToCommandMessage() => string.IsNullOrWhiteSpace(MessageForChat) ? null : MessageForChat;
}
