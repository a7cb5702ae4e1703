using System.Drawing;
using SkiaSharp;

namespace Images.Core;

/// <summary>
/// Compares the template with every place of the image, by the sum of the absolute differences of the colour channels.
/// A place is given up as soon as its sum passes the best one's so far (or the bound of the similarity asked for),
/// trying first the template pixels that stand out most from its average colour, which rules most places out early.
/// </summary>
public sealed class ImageMatcher : IImageMatcher
{
    /// <inheritdoc />
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="minSimilarity"/> is outside 0..1.</exception>
    public Rectangle? Find(Picture image, Picture template, double minSimilarity)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(minSimilarity);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(minSimilarity, 1);
        using var haystack = Decode(image);
        using var needle = Decode(template);
        int width = haystack.Width, height = haystack.Height, w = needle.Width, h = needle.Height;
        int stride = haystack.RowBytes, templateStride = needle.RowBytes;
        if (w > width || h > height)
            return null;

        var pixels = haystack.GetPixelSpan();
        var templatePixels = needle.GetPixelSpan().ToArray();
        var order = ComparisonOrder(templatePixels, w, h, templateStride);
        if (order.Length == 0)
            return new Rectangle(0, 0, w, h);

        // Differences are summed over 3 channels of 255 each. A place is taken when its sum is within the limit: the
        // bound of the similarity asked for, then less than the best place's, so the first of equal places stays.
        var limit = (long)Math.Floor((1 - minSimilarity) * 255 * 3 * order.Length);
        Point? found = null;
        for (var y = 0; y <= height - h; y++)
        {
            for (var x = 0; x <= width - w; x++)
            {
                long sum = 0;
                var i = 0;
                for (; i < order.Length && sum <= limit; i++)
                {
                    var (tx, ty) = order[i];
                    var p = (y + ty) * stride + (x + tx) * 4;
                    var t = ty * templateStride + tx * 4;
                    sum += Math.Abs(pixels[p] - templatePixels[t]) + Math.Abs(pixels[p + 1] - templatePixels[t + 1])
                           + Math.Abs(pixels[p + 2] - templatePixels[t + 2]);
                }

                if (i == order.Length && sum <= limit)
                {
                    limit = sum - 1;
                    found = new Point(x, y);
                    if (sum == 0)
                        return new Rectangle(x, y, w, h);
                }
            }
        }

        return found is { } at ? new Rectangle(at.X, at.Y, w, h) : null;
    }

    /// <summary>The template's visible pixels, those furthest from its average colour first.</summary>
    private static (int X, int Y)[] ComparisonOrder(byte[] pixels, int width, int height, int stride)
    {
        var visible = Enumerable.Range(0, width * height)
            .Select(i => (X: i % width, Y: i / width, At: i / width * stride + i % width * 4))
            .Where(p => pixels[p.At + 3] != 0)
            .ToList();
        if (visible.Count == 0)
            return [];

        var mean = new double[3];
        for (var c = 0; c < 3; c++)
            mean[c] = visible.Average(p => pixels[p.At + c]);

        return visible
            .OrderByDescending(p => Math.Abs(pixels[p.At] - mean[0]) + Math.Abs(pixels[p.At + 1] - mean[1]) + Math.Abs(pixels[p.At + 2] - mean[2]))
            .Select(p => (p.X, p.Y))
            .ToArray();
    }

    /// <summary>The picture as 4 bytes a pixel: blue, green, red, alpha.</summary>
    private static SKBitmap Decode(Picture picture)
    {
        using var png = new MemoryStream();
        picture.Save(png);
        png.Position = 0;
        var decoded = SKBitmap.Decode(png) ?? throw new ArgumentException("The picture is not a readable image.", nameof(picture));
        if (decoded.ColorType == SKColorType.Bgra8888)
            return decoded;

        using (decoded)
            return decoded.Copy(SKColorType.Bgra8888) ?? throw new ArgumentException("The picture's colours can't be read.", nameof(picture));
    }
}
