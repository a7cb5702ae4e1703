/*
 * Sealed exception that carries a message and, optionally, the underlying exception that caused
 * the failure.
 */
namespace Activities.Web.Core.CoreBrowsers;

public sealed class CoreBrowserException : Exception
{
    public CoreBrowserException(string message) : base(message)
    { }

    public CoreBrowserException(string message, Exception innerException) : base(message, innerException)
    { }
}
