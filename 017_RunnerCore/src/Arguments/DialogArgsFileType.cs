namespace Runner.Core.Arguments;

/// <summary>
/// Kinds of file a file dialog is opened for.
/// </summary>
public enum DialogArgsFileType
{
    /// <summary>A robot project: a project file or a zip of one.</summary>
    EvvivioProject
}
