using Dock.Model.Core;

namespace Studio.Extensions;

internal static class DockExtensions
{
    /// <summary>Adds the dockable unless the list holds it already.</summary>
    internal static void AddIfMissing(this IList<IDockable>? dockables, IDockable dockable)
    {
        if (dockables is not null && !dockables.Contains(dockable))
        {
            dockables.Add(dockable);
        }
    }
}
