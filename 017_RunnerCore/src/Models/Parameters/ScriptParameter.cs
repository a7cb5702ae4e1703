using BR.Enums;
using BR.Logic;

namespace Runner.Core.Models.Parameters;

/// <summary>
/// A script parameter as the Runner offers it: the script's own declaration and the value the
/// user gave, kept as text in the contact's parameters.json.
/// </summary>
public class ScriptParameter
{
    private string? _name;

    /// <summary>
    /// The parameter as declared in the script (name, type, default expression).
    /// </summary>
    public Parameter Parameter { get; set; } = new();

    /// <summary>
    /// The script the parameter belongs to, relative to the project's folder.
    /// </summary>
    public string ScriptFilePath { get; set; } = string.Empty;

    /// <summary>
    /// How the parameter is offered: the script's runner type plus the editor kind
    /// (<see cref="ScriptParameterType.DateTime"/>, <see cref="ScriptParameterType.Boolean"/>,
    /// <see cref="ScriptParameterType.FilePath"/>, <see cref="ScriptParameterType.FolderPath"/>).
    /// </summary>
    public ScriptParameterType Flags { get; set; }

    /// <summary>
    /// Name the value is passed under; the declared name when not set.
    /// </summary>
    public string? Name
    {
        get => _name ?? Parameter?.Name;
        set => _name = value;
    }

    /// <summary>
    /// The value as text: a C# literal or expression, or the date part (ISO 8601) of a date.
    /// </summary>
    public string? Value { get; set; }

    /// <summary>
    /// The time of day of a date value; null for other types.
    /// </summary>
    public string? SubValue { get; set; }

    /// <summary>
    /// A verbatim string value (@"...") without its quoting, as the editor shows it.
    /// </summary>
    public string? ValueJson { get; set; }
}
