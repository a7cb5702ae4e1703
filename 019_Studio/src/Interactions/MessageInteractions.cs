using System.Collections.Generic;
using System.Reactive;
using QLicense;
using ReactiveUI;

namespace Studio.Interactions;

/// <summary>
/// Messages and questions that view models and services put to the user without knowing the
/// window that shows them. The application registers the global handlers at start-up; a handler
/// registered later (by a window while it is active) answers first.
/// </summary>
/// <remarks>
/// The questions answer true for yes, false for no, and null when the user cancels or closes the
/// box; callers treat null as "abort".
/// </remarks>
internal static class MessageInteractions
{
    /// <summary>
    /// Shows an information message.
    /// </summary>
    public static Interaction<string, Unit> Information { get; } = new();

    /// <summary>
    /// Shows an error for the exception given.
    /// </summary>
    public static Interaction<Exception, Unit> Error { get; } = new();

    /// <summary>
    /// Asks the user to confirm the text given, with Yes, No and Cancel.
    /// </summary>
    public static Interaction<string, bool?> Confirmation { get; } = new();

    /// <summary>
    /// Shows the text of an error that an observable pipeline raised and nobody handled.
    /// </summary>
    public static Interaction<string, Unit> UnhandledObservableError { get; } = new();

    /// <summary>
    /// Tells the user that a file could not be saved.
    /// </summary>
    public static Interaction<Exception, Unit> FileSaveError { get; } = new();

    /// <summary>
    /// Tells the user that the background connection to the Master server failed, including
    /// failures to read or decrypt the stored connection.
    /// </summary>
    public static Interaction<Exception, Unit> MasterBackgroundConnectionError { get; } = new();

    /// <summary>
    /// Tells the user that a project could not be uploaded to the Master server.
    /// </summary>
    public static Interaction<Exception, Unit> MasterProjectUploadError { get; } = new();

    /// <summary>
    /// Tells the user that the project information could not be read from the Master server.
    /// </summary>
    public static Interaction<Exception, Unit> MasterProjectGetInfoError { get; } = new();

    /// <summary>
    /// Tells the user that no competitive (shared) licence could be had, with the refusal given.
    /// The handler only reports the refusal: it checks the local licence to suggest what to use
    /// instead, and never changes the result it is given.
    /// </summary>
    public static Interaction<LicenseValidationResult, Unit> CompetitiveLicenseError { get; } = new();

    /// <summary>
    /// Asks whether the changes of the open project are saved before the Studio closes.
    /// </summary>
    public static Interaction<Unit, bool?> ConfirmSaveProjectChanges { get; } = new();

    /// <summary>
    /// Asks whether the temporary (unsaved) copy found for the file named is opened.
    /// </summary>
    public static Interaction<string, bool?> ConfirmOpeningTemporaryFile { get; } = new();

    /// <summary>
    /// Asks whether the temporary (unsaved) copies found for the files named are opened.
    /// </summary>
    public static Interaction<IEnumerable<string>, bool?> ConfirmOpeningTemporaryFiles { get; } = new();

    /// <summary>
    /// Asks the user to confirm an action with Yes and No; buttonText is shown as the caption of
    /// the box.
    /// </summary>
    public static Interaction<(string message, string buttonText), bool?> ConfirmAction { get; } = new();
}
