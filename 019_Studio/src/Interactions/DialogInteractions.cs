using System.Reactive;
using ReactiveUI;
using Studio.ViewModels;

namespace Studio.Interactions;

/// <summary>
/// Requests to show a dialog window, raised by view models that do not know the windows. The
/// application registers the global handlers at start-up; a view registered later answers first
/// while it is active.
/// </summary>
internal static class DialogInteractions
{
    /// <summary>
    /// Shows, over the main window, the dialog window registered in Splat for the type given.
    /// Completes as soon as the dialog is open, not when it closes; nothing is shown when the
    /// type resolves to no window.
    /// </summary>
    public static Interaction<Type, Unit> ShowDialogInteraction { get; } = new();

    /// <summary>
    /// Shows the licence activation window for the view model given and answers true when the
    /// user activated a licence, false for demo mode or when the window could not be shown.
    /// </summary>
    public static Interaction<ActivationViewModel, bool> ShowActivationDialog { get; } = new();
}
