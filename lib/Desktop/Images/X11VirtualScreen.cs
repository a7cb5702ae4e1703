using System.Drawing;
using System.Numerics;
using System.Runtime.Versioning;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;
using SkiaSharp;

namespace Images.Core;

/// <summary>Captures the X root window (the whole desktop) with <c>XGetImage</c>.</summary>
[SupportedOSPlatform("linux")]
public sealed unsafe class X11VirtualScreen : IVirtualScreen, IDisposable
{
    /// <summary>All planes, for <c>XGetImage</c>'s plane mask.</summary>
    private static readonly nuint AllPlanes = nuint.MaxValue;

    private readonly Lock _gate = new();
    private SafeDisplayHandle? _display;
    private bool _disposed;

    /// <inheritdoc />
    /// <exception cref="ArgumentException">The rectangle lies entirely outside the screen.</exception>
    /// <exception cref="InvalidOperationException">No X display, or the capture failed.</exception>
    public Picture GetScreenshot(Rectangle rectangle)
    {
        lock (_gate)
        {
            var display = GetDisplay();
            var root = XLib.XDefaultRootWindow(display);
            if (XLib.XGetWindowAttributes(display, root.Value.Value, out var rootAttributes) == 0)
                throw new InvalidOperationException("Cannot read the root window's size.");

            var area = Rectangle.Intersect(rectangle, new Rectangle(0, 0, rootAttributes.width, rootAttributes.height));
            if (area.Width <= 0 || area.Height <= 0)
                throw new ArgumentException($"The rectangle {rectangle} lies outside the screen.", nameof(rectangle));

            var image = XLib.XGetImage(display, root.Value.Value, area.X, area.Y, (uint)area.Width,
                (uint)area.Height, AllPlanes, XLib.ZPixmap);
            if (image == null)
                throw new InvalidOperationException($"XGetImage failed for {area}.");

            try
            {
                using var bitmap = new SKBitmap(area.Width, area.Height, SKColorType.Bgra8888, SKAlphaType.Opaque);
                CopyPixels(image, bitmap);
                using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                return new Picture(png.ToArray());
            }
            finally
            {
                // XDestroyImage is a macro for this function pointer.
                image->destroy_image(image);
            }
        }
    }

    /// <summary>Closes the display connection.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _display?.Dispose();
            _display = null;
        }
    }

    /// <summary>The connection, opened on first use and kept.</summary>
    private SafeDisplayHandle GetDisplay()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        return _display ??= XLib.XOpenDisplay();
    }

    /// <summary>
    /// Converts the image's pixels to BGRA. Each pixel is read by the image's bits per pixel and byte
    /// order, and each channel is taken out through the image's red, green and blue masks.
    /// </summary>
    private static void CopyPixels(XImage* image, SKBitmap bitmap)
    {
        var bytesPerPixel = image->bits_per_pixel / 8;
        if (bytesPerPixel is < 1 or > 4 || image->bits_per_pixel % 8 != 0)
            throw new NotSupportedException($"Images of {image->bits_per_pixel} bits per pixel are not supported.");

        var red = new Channel(image->red_mask);
        var green = new Channel(image->green_mask);
        var blue = new Channel(image->blue_mask);
        var msbFirst = image->byte_order != XLib.LSBFirst;
        var target = (byte*)bitmap.GetPixels();

        for (var y = 0; y < image->height; y++)
        {
            var source = image->data + (long)y * image->bytes_per_line;
            var row = target + (long)y * bitmap.RowBytes;
            for (var x = 0; x < image->width; x++, source += bytesPerPixel)
            {
                uint pixel = 0;
                for (var i = 0; i < bytesPerPixel; i++)
                {
                    var shift = msbFirst ? 8 * (bytesPerPixel - 1 - i) : 8 * i;
                    pixel |= (uint)source[i] << shift;
                }

                row[4 * x] = blue.Read(pixel);
                row[4 * x + 1] = green.Read(pixel);
                row[4 * x + 2] = red.Read(pixel);
                row[4 * x + 3] = 255;
            }
        }
    }

    /// <summary>One colour channel of a pixel value, given by its mask, scaled to 8 bits.</summary>
    private readonly struct Channel
    {
        private readonly uint _mask;
        private readonly int _shift;
        private readonly int _bits;

        public Channel(nuint mask)
        {
            _mask = (uint)mask;
            _shift = _mask == 0 ? 0 : BitOperations.TrailingZeroCount(_mask);
            _bits = BitOperations.PopCount(_mask);
        }

        public byte Read(uint pixel)
        {
            if (_bits == 0)
                return 0;

            var value = (pixel & _mask) >> _shift;
            return _bits >= 8
                ? (byte)(value >> (_bits - 8))
                : (byte)(value * 255 / ((1u << _bits) - 1));
        }
    }
}
