using Avalonia;
using Avalonia.Controls;

namespace PluginInstaller.Extensions;

internal static class VisualExtensions
{
    /// <summary>The window the visual is shown in.</summary>
    public static Window GetWindow(this Visual visual)
        => TopLevel.GetTopLevel(visual) as Window
           ?? throw new InvalidOperationException("The control is not shown in a window.");
}
