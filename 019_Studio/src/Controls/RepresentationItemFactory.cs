using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Documents;
using NuGet.Packaging;

namespace Studio.Controls;

/// <summary>
/// Base for the caption-piece pools. An item is either displayed or cached; the derived Get methods
/// move items between the two sets and never dispose them.
/// </summary>
internal abstract class RepresentationItemFactory<T> where T : AvaloniaObject
{
    // Collections of representation elements (inlines).
    private protected readonly HashSet<T> _displayedItems;
    private protected readonly HashSet<T> _cachedItems;

    private protected RepresentationItemFactory()
    {
        _displayedItems = new HashSet<T>();
        _cachedItems    = new HashSet<T>();
    }

    // Adds all of the currently displayed items to the cache and removes them from the currently displayed items.
    internal void CacheAllDisplayedItems()
    {
        // Called before a caption is rebuilt, so every piece shown so far becomes available for
        // reuse in the next build.
        _cachedItems.AddRange(_displayedItems);
        _displayedItems.Clear();
    }
}
