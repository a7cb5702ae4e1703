/*
 * Turns a pipe-separated filter string of alternating display names and pattern lists into
 * Avalonia file picker types.
 */
using Avalonia.Platform.Storage;

namespace Studio.Helpers;

internal static class FileDialogHelper
{
    internal static List<FilePickerFileType> ParseFilters(string filter)
    {
        string[] segments = filter.Split('|');
        List<FilePickerFileType> result = new List<FilePickerFileType>(segments.Length / 2);
        // Segments are read in pairs, so the string must alternate name and patterns. For example,
        // "Text|*.txt;*.log" yields one type named Text with patterns *.txt and *.log.
        for (int i = 0; i < segments.Length; i += 2)
        {
            var fileType = new FilePickerFileType(name: segments[i])
            {
                Patterns = segments[i + 1].Trim().Split(';')
            };
            result.Add(fileType);
        }

        return result;
    }
}
