namespace Studio.Project;

/// <summary>What a template creates.</summary>
public enum TemplateKind
{
    Script,
    Project
}

/// <summary>The name, description and version of a template, as the user gives them when saving one.</summary>
public sealed record TemplateDescription(string Name, string Description, string Version);

/// <summary>
/// A template the new scripts or projects are made from: a built-in one (<see cref="ArchivePath"/>
/// null), or a template archive the user saved (see <see cref="TemplateArchive"/>).
/// </summary>
public abstract record FileTemplate(string Name, string Description, string Version, string? ArchivePath)
{
    public bool IsBuiltIn => ArchivePath is null;

    public abstract TemplateKind Kind { get; }

    public override string ToString() => Name;
}

/// <summary>A template of a script: one script file and, beside it, the other files it needs.</summary>
public sealed record ScriptTemplate(string Name, string Description, string Version, string? ArchivePath)
    : FileTemplate(Name, Description, Version, ArchivePath)
{
    /// <summary>The built-in template: a script with no steps.</summary>
    public static ScriptTemplate Empty { get; } = new("Empty script", "A script with no steps.", "1.0", null);

    public override TemplateKind Kind => TemplateKind.Script;
}

/// <summary>A template of a project: its project file, scripts and other files.</summary>
public sealed record ProjectTemplate(string Name, string Description, string Version, string? ArchivePath)
    : FileTemplate(Name, Description, Version, ArchivePath)
{
    /// <summary>The built-in template: a project whose only script, the main one, has no steps.</summary>
    public static ProjectTemplate Empty { get; } = new("Empty project", "A project with one empty main script.", "1.0", null);

    public override TemplateKind Kind => TemplateKind.Project;
}
