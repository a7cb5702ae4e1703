namespace Runner.Core.Models.Messages.Content;

/// <summary>
/// Additional content of a chat message (a robot log line, a stack trace), stored apart from the
/// messages and read back by launch.
/// </summary>
public interface IContent
{
    Guid Id { get; }

    /// <summary>The message this content belongs to.</summary>
    Guid MessageId { get; }

    /// <summary>The robot launch, or <c>ReservedGuids.NoLaunchGuidForMessage</c>.</summary>
    Guid LaunchId { get; }

    DateTime DateTime { get; }

    ContentType Type { get; }

    string Text { get; }
}
