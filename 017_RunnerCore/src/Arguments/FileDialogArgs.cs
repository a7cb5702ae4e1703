namespace Runner.Core.Arguments;

/// <summary>
/// What the view's open-file dialog is asked to show; it answers with the chosen path, or null
/// when closed.
/// </summary>
public class FileDialogArgs
{
    /// <summary>The file name proposed at opening.</summary>
    public string FileName { get; set; } = string.Empty;

    public DialogArgsFileType FileType { get; set; }

    public List<OpenFileDialogFilter> Filters { get; set; } = new();
}
