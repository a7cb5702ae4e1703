namespace Runner.Core.Arguments;

/// <summary>
/// One filter of an open-file dialog: a name and the file extensions it shows.
/// </summary>
public class OpenFileDialogFilter
{
    public string FilterName { get; set; } = string.Empty;

    /// <summary>Extensions with or without the leading dot, for example ".zip".</summary>
    public List<string> Extensions { get; set; } = new();
}
