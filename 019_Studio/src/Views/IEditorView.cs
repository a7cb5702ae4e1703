namespace Studio.Views;

/// <summary>A view that edits in its own window and asks before that window closes with unsaved changes.</summary>
public interface IEditorView
{
    /// <summary>Set when the window may close without asking (the changes are saved or dropped).</summary>
    bool ForceClose { get; set; }
}
