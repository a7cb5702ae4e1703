namespace Runner.Core.Exceptions;

/// <summary>
/// The project was saved in a version this Runner cannot run. <see cref="ErrorMessage"/> says
/// which versions meet.
/// </summary>
public class EvvivioProjectVersionNotCompatibleException : Exception
{
    public EvvivioProjectVersionNotCompatibleException(string errorMessage)
        : base(errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// The reason shown to the user, without any heading.
    /// </summary>
    public string ErrorMessage { get; }
}
