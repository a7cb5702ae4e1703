using Avalonia.Controls;

namespace Studio.Extensions;

internal static class WindowExtensions
{
    /// <summary>
    /// Hides the window with the windows it owns; disposing the result shows them again.
    /// </summary>
    internal static IDisposable HideHierarchy(this Window window)
    {
        var hidden = window.OwnedWindows.Where(w => w.IsVisible).Prepend(window).ToList();
        hidden.ForEach(w => w.Hide());
        return System.Reactive.Disposables.Disposable.Create(() => hidden.ForEach(w => w.Show()));
    }
}
