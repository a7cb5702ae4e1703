namespace Runner.Core.Models.Messages;

/// <summary>
/// What a chat message is for; the chat view picks its look from this, and the chat decides from it
/// whether the message counts as conversation (stored, dated) or as a passing notice.
/// </summary>
public enum MessageType
{
    /// <summary>Ordinary text.</summary>
    Plain,

    /// <summary>An error report.</summary>
    Error,

    /// <summary>A hint shown in the chat only: never stored, no date separator, no unread count.</summary>
    Notice,

    /// <summary>A date separator the chat puts before the first message of a day.</summary>
    SystemDate,

    /// <summary>The placeholder of a chat whose history is empty.</summary>
    EmptyHistory,

    /// <summary>A robot's MessageBox step waiting to be confirmed.</summary>
    MessageBox,

    /// <summary>A robot's InputBox step waiting for a typed answer.</summary>
    InputBox,

    /// <summary>A robot's InputBox step waiting for a file path.</summary>
    FileInputBox,

    /// <summary>Asks the user to open the parameters window of the project.</summary>
    OpenParametersWindow,

    /// <summary>The parameters a robot run was started with.</summary>
    Parameters,

    /// <summary>Log lines of a running robot.</summary>
    RobotLog
}
