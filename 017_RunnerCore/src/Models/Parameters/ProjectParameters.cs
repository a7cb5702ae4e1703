using Newtonsoft.Json;

namespace Runner.Core.Models.Parameters;

/// <summary>
/// One named set of values for a project's script parameters, with the outcome of reading them.
/// </summary>
public class ProjectParameters
{
    /// <summary>
    /// Name of the set; null for the default set.
    /// </summary>
    public string? NameSet { get; set; }

    public List<ScriptParameter> ScriptParameters { get; set; } = new();

    /// <summary>
    /// Whether the parameters window opens before each start of the project.
    /// </summary>
    public bool IsStartup { get; set; }

    /// <summary>
    /// Set when a parameter's default value or type could not be read.
    /// </summary>
    public bool HasError { get; set; }

    /// <summary>
    /// What went wrong when <see cref="HasError"/> is set.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Whether the set holds any parameter.
    /// </summary>
    [JsonIgnore]
    public bool HasParameters => ScriptParameters is { Count: > 0 };
}
