namespace Runner.Core.Exceptions;

/// <summary>
/// The file is not a project the Runner can take: missing, unreadable, of an old format, or not
/// fit for the Runner's compatibility settings.
/// </summary>
public class InvalidEvvivioProjectException : Exception
{
    public InvalidEvvivioProjectException(string message)
        : base(message)
    {
    }

    public InvalidEvvivioProjectException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
