namespace Images.Core;

/// <summary>A captured image, held as PNG.</summary>
public class Picture
{
    private readonly byte[] _png;

    /// <summary>Wraps the bytes of a PNG file.</summary>
    internal Picture(byte[] png)
    {
        _png = png;
    }

    /// <summary>Writes the image to the stream as PNG.</summary>
    public void Save(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        stream.Write(_png);
    }
}
