namespace Runner.Core.Exceptions;

/// <summary>
/// The user cancelled choosing the version a project is to be taken as; the project is rejected
/// without a message.
/// </summary>
public class UserCanceledPresetProjectVersionException : Exception
{
    public UserCanceledPresetProjectVersionException()
        : base("The user cancelled choosing the project version.")
    {
    }
}
