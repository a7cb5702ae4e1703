/*
 * Logging methods whose bodies the logging source generator writes from their LoggerMessage
 * attributes; each logs one fixed message at Information level.
 */
using Microsoft.Extensions.Logging;

namespace Activities.Desktop.Linux.Core;

/// <summary>
/// The log lines of element picking.
/// </summary>
internal static partial class LoggerExtensions
{
    [LoggerMessage(Level = LogLevel.Information, Message = "Element selection started")]
    public static partial void ElementSelectionStarted(this ILogger logger);

    [LoggerMessage(Level = LogLevel.Information, Message = "The user cancelled the element selection")]
    public static partial void UserSelectionFinished(this ILogger logger);
}
