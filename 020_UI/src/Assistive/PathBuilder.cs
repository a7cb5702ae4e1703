/*
 * Shortens a backslash path for display by dropping parts from its middle and inserting one
 * ellipsis part where they were.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.Assistive;

public class PathBuilder
{
    private static readonly string Ellipsis = "...";
    private static readonly string Separator = "\\";

    public static string BuildShortPath(string filePath, int maxLength)
    {
        if (string.IsNullOrEmpty(filePath)) return string.Empty;
        if (filePath.Length <= maxLength) return filePath;

        List<string> pathParts = filePath.Split('\\').ToList();
        if (pathParts.Count <= 2) return filePath;

        int totalLength = pathParts.Select(p => p.Length).Sum() + (pathParts.Count - 1);
        int middleIndex = 0;

        // For example, C:\a\bb\ccc\d.txt with a maximum of 12 drops bb, then ccc, then a, and
        // gives C:\...\d.txt. Removal stops at two parts, even if the path is still too long.
        while (totalLength + Ellipsis.Length > maxLength)
        {
            if (pathParts.Count == 2) break;

            middleIndex = pathParts.Count / 2;
            totalLength -= (pathParts[middleIndex].Length + Separator.Length);
            pathParts.RemoveAt(middleIndex);
        }

        pathParts.Insert(middleIndex, Ellipsis);

        return string.Join(Separator, pathParts.Where(p => p is not null));
    }
}
