using Dock.Model.Core;

namespace Studio.Helpers;

/// <summary>Keeps a dock layout (the panels of a screen, their places and sizes) in a file.</summary>
public interface ILayoutSerializer
{
    /// <summary>Writes the layout to the file, in place of what it held; its folder is created when missing.</summary>
    void Save<T>(T layout, string path) where T : class, IDockable;

    /// <summary>The layout kept in the file; null when there is none, or it can't be read (the default layout is then used).</summary>
    T? Load<T>(string path) where T : class, IDockable;
}
