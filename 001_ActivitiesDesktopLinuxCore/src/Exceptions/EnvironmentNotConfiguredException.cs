using System;
using System.Collections.Generic;

namespace Activities.Desktop.Linux.Core.Exceptions;

/// <summary>
/// The process lacks environment variables that applications need to publish their accessible
/// trees; <see cref="InvalidVariables"/> lists them as NAME=value.
/// </summary>
public class EnvironmentNotConfiguredException : Exception
{
    public EnvironmentNotConfiguredException(string message, List<string> invalidVariables)
        : base($"{message} {string.Join(", ", invalidVariables)}")
    {
        InvalidVariables = invalidVariables;
    }

    public IReadOnlyList<string> InvalidVariables { get; }
}
