using Avalonia.Collections;
using Dock.Model.Core;
using Dock.Serializer;
using Newtonsoft.Json;

namespace Studio.Helpers;

/// <summary>The layout as Dock's JSON (types named in it), with Avalonia's lists for the model of Dock.Model.Avalonia.</summary>
public sealed class LayoutSerializer : ILayoutSerializer
{
    private readonly DockSerializer _serializer = new(typeof(AvaloniaList<>));

    public void Save<T>(T layout, string path) where T : class, IDockable
    {
        ArgumentNullException.ThrowIfNull(layout);
        var fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        // Written aside first, so that a failed write leaves the last layout whole.
        var temporaryPath = fullPath + ".tmp";
        using (var stream = File.Create(temporaryPath))
        {
            _serializer.Save(stream, layout);
        }

        File.Move(temporaryPath, fullPath, overwrite: true);
    }

    public T? Load<T>(string path) where T : class, IDockable
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            using var stream = File.OpenRead(path);
            return _serializer.Load<T?>(stream);
        }
        catch (Exception e) when (e is JsonException or IOException or UnauthorizedAccessException or InvalidCastException)
        {
            return null;
        }
    }
}
