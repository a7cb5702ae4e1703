using System.Drawing;

namespace Images.Core;

/// <summary>Finds a small image (a template) inside a bigger one, such as a screenshot.</summary>
public interface IImageMatcher
{
    /// <summary>
    /// Where <paramref name="template"/> matches <paramref name="image"/> best, in the image's pixels; null when no place
    /// reaches <paramref name="minSimilarity"/> (1: every pixel the same; 0: anything matches). The template's fully
    /// transparent pixels match anything.
    /// </summary>
    Rectangle? Find(Picture image, Picture template, double minSimilarity);
}
