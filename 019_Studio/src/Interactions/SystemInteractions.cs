using System.Reactive;
using ReactiveUI;

namespace Studio.Interactions;

/// <summary>
/// Requests to the operating system (clipboard and new Studio processes) that view models raise
/// without knowing the window or platform. The application registers the global handlers at
/// start-up; a handler registered later answers first, so a view can take over while it is
/// active.
/// </summary>
internal static class SystemInteractions
{
    /// <summary>
    /// Puts the given text on the clipboard. Completes without copying when there is no clipboard.
    /// </summary>
    public static Interaction<string, Unit> CopyText { get; } = new();

    /// <summary>
    /// Tells whether the clipboard holds data in the given format. The answer is false when there
    /// is no clipboard.
    /// </summary>
    public static Interaction<string, bool> ClipboardContainsData { get; } = new();

    /// <summary>
    /// Reads the clipboard data of the given format, or null when there is none. XML formats
    /// stored as bytes come back as text.
    /// </summary>
    public static Interaction<string, object?> GetClipboardData { get; } = new();

    /// <summary>
    /// Reads the clipboard text, or null when there is no text or no clipboard.
    /// </summary>
    public static Interaction<Unit, string?> GetClipboardText { get; } = new();

    /// <summary>
    /// Replaces the clipboard content with the data given, stored under the one format given.
    /// </summary>
    public static Interaction<(string Format, object Data), Unit> SetClipboardData { get; } = new();

    /// <summary>
    /// Opens the file at the given path in a new Studio process.
    /// </summary>
    public static Interaction<string, Unit> OpenInNewStudioWindow { get; } = new();
}
