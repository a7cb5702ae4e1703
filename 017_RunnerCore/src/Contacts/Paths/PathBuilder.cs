using BR.Logic.Savers;

namespace Runner.Core.Contacts.Paths;

/// <summary>The file names the Runner looks for.</summary>
public static class PathBuilder
{
    /// <summary>The extension of a project file, without the dot.</summary>
    public static readonly string EvvivioProjectExtensions = FileSaver.ProjectExtension.TrimStart('.');
}
