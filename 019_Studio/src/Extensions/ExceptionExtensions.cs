using System.Text;

namespace Studio.Extensions;

internal static class ExceptionExtensions
{
    /// <summary>
    /// The message of the exception followed by the messages of its inner exceptions, one a line,
    /// outermost first. Every inner exception of an AggregateException is included; a message
    /// equal to the one just before it is written once.
    /// </summary>
    internal static string GetFullMessage(this Exception exception)
    {
        var builder = new StringBuilder();
        string? previous = null;

        foreach (var message in EnumerateMessages(exception))
        {
            if (string.IsNullOrWhiteSpace(message) || message == previous)
            {
                continue;
            }

            if (builder.Length > 0)
            {
                builder.AppendLine();
            }

            builder.Append(message);
            previous = message;
        }

        return builder.ToString();
    }

    private static IEnumerable<string> EnumerateMessages(Exception exception)
    {
        yield return exception.Message;

        if (exception is AggregateException aggregate)
        {
            foreach (var inner in aggregate.InnerExceptions)
            {
                foreach (var message in EnumerateMessages(inner))
                {
                    yield return message;
                }
            }
        }
        else if (exception.InnerException is { } inner)
        {
            foreach (var message in EnumerateMessages(inner))
            {
                yield return message;
            }
        }
    }
}
