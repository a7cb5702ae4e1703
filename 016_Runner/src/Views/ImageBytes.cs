using Avalonia.Media.Imaging;

namespace Runner.Views;

/// <summary>Turns the picture bytes the view models hold (PNG and the like) into a bitmap.</summary>
internal static class ImageBytes
{
    /// <summary>The decoded bitmap, or null for no bytes or bytes that are no picture.</summary>
    internal static Bitmap? ToBitmap(byte[]? bytes)
    {
        if (bytes is not { Length: > 0 })
            return null;
        try
        {
            using var stream = new MemoryStream(bytes);
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
