// Stand-in for the MessageBox.Avalonia package (not served by any registry): the box its callers show.
using Avalonia.Controls;

namespace MsBox.Avalonia;

/// <summary>A message box; each Show method completes with the pressed button's result.</summary>
public interface IMsBox<T>
{
    /// <summary>Modal window over the owner; a plain window when the owner is null.</summary>
    Task<T> ShowWindowDialogAsync(Window? owner);

    /// <summary>Overlay inside the owner; falls back to <see cref="ShowWindowDialogAsync"/> when the owner has no overlay layer.</summary>
    Task<T> ShowAsPopupAsync(Window? owner);
}
