namespace Studio.Project.Helpers;

/// <summary>
/// The clipboard formats the Studio uses beside Avalonia's: plain text, and the formats whose
/// data is XML that the clipboard hands over as UTF-16 bytes (none yet).
/// </summary>
public static class DataFormats
{
    public static readonly string Text = "Text";

    /// <summary>The formats whose data arrives as UTF-16 bytes of XML text.</summary>
    public static IReadOnlySet<string> XmlDataFormats { get; } = new HashSet<string>();
}
