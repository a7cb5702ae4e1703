namespace Runner.Views.Dialogs;

/// <summary>
/// The fields <see cref="ContactEditWindow"/> shows for one contact. A field left null is not
/// shown; the window writes the edited values back into this object when OK is pressed.
/// </summary>
public sealed class ContactEditForm
{
    public string Title { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    /// <summary>The one or two letters drawn on the contact's icon; empty for the name's first letter.</summary>
    public string? IconLetters { get; set; }

    public string? Description { get; set; }

    public string? Address { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public bool? AutoConnect { get; set; }

    /// <summary>Whether the robot's steps are written to the task's chat and history.</summary>
    public bool? WriteRobotSteps { get; set; }

}
