namespace Runner.Core.Arguments;

/// <summary>
/// Arguments of a chat action command: the text shown for it in the chat, the contact it was sent
/// from and the contact it acts on.
/// </summary>
public interface IChatCommandArgs
{
    /// <summary>The command as the user would type it; echoed to the chat when the command runs.</summary>
    string? MessageForChat { get; set; }

    /// <summary>The contact whose chat the command came from.</summary>
    Guid SourceContactGuid { get; set; }

    /// <summary>The contact the command acts on.</summary>
    Guid TargetContactGuid { get; set; }

    /// <summary>The folder path of the target contact (<c>IContact.Paths.Path</c>); null when not known.</summary>
    string? ContactPath { get; set; }

    /// <summary>The chat text of the command, or null when there is none.</summary>
    string? ToCommandMessage();
}
