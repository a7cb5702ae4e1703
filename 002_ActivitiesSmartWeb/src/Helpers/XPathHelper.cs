/*
 * Compares XPath strings segment by segment. Tag names are compared case-insensitively, and a
 * missing position index counts as 1. Both public methods split on '/' and drop empty parts, so
 * leading, trailing and doubled slashes make no difference.
 */
using System;
using System.Linq;

namespace Activities.SmartWeb.Helpers;

public static class XPathHelper
{
    public static bool CompareXPaths(string? xpath1, string? xpath2)
    {
        // Null or blank input never matches, even when both sides are blank.
        if (string.IsNullOrWhiteSpace(xpath1) || string.IsNullOrWhiteSpace(xpath2))
        {
            return false;
        }

        string[] segments1 = GetXPathSegments(xpath1);
        string[] segments2 = GetXPathSegments(xpath2);

        // Paths of different depth never match, for example "/html/body" against "/html/body/div".
        if (segments1.Length != segments2.Length)
        {
            return false;
        }

        for (int i = 0; i < segments1.Length; i++)
        {
            (string tagName1, int index1) = ParseSegment(segments1[i]);
            (string tagName2, int index2) = ParseSegment(segments2[i]);

            // For example, "html/body/DIV[2]" matches "/html/body/div[2]", but "div[2]" does not
            // match "div[3]".
            if (!tagName1.Equals(tagName2, StringComparison.OrdinalIgnoreCase) ||
                index1 != index2)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the number of consecutive matching XPath segments from the beginning.
    /// Used to find common ancestor depth between two XPaths.
    /// </summary>
    public static int GetSharedXPathPrefixLength(string xpath1, string xpath2)
    {
        string[] segments1 = GetXPathSegments(xpath1);
        string[] segments2 = GetXPathSegments(xpath2);

        int matchCount = 0;
        // Compares only up to the shorter path and stops at the first mismatch, so
        // "/html/body/div[2]/p" and "/html/body/div[3]" give 2.
        int minLength = Math.Min(segments1.Length, segments2.Length);

        for (int i = 0; i < minLength; i++)
        {
            (string tagName1, int index1) = ParseSegment(segments1[i]);
            (string tagName2, int index2) = ParseSegment(segments2[i]);

            if (!tagName1.Equals(tagName2, StringComparison.OrdinalIgnoreCase) || index1 != index2)
            {
                break;
            }

            matchCount++;
        }

        return matchCount;
    }

    private static string[] GetXPathSegments(string xpath)
    {
        return xpath
            .Trim()
            .Split(['/'], StringSplitOptions.RemoveEmptyEntries);
    }

    private static (string tagName, int index) ParseSegment(string segment)
    {
        int indexStart = segment.IndexOf('[');
        // A '[' at position 0, as in "[2]", fails this test, so the whole segment becomes the tag.
        if (indexStart > 0)
        {
            string tag = segment[..indexStart];
            int indexEnd = segment.IndexOf(']', indexStart);
            if (indexEnd > indexStart &&
                int.TryParse(segment[(indexStart + 1)..indexEnd], out int idx))
            {
                return (tag, idx);
            }
        }

        // Also reached when the bracket content is not an integer. In that case the whole text,
        // such as "li[last()]", is used as the tag with index 1.
        return (segment, 1); // Default index
    }
}
