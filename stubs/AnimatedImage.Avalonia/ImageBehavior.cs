// Stand-in for the AnimatedImage.Avalonia package (not served by any registry): own code, written from
// its callers. It shows the first frame of the image only; it does not animate.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AnimatedImage.Avalonia;

/// <summary>Attached properties that put an (animated) image file into an <see cref="Image"/>.</summary>
public static class ImageBehavior
{
    /// <summary>The image to show: an avares:// (or other) URI, as a <see cref="Uri"/> or a string.</summary>
    public static readonly AttachedProperty<object?> AnimatedSourceProperty =
        AvaloniaProperty.RegisterAttached<Image, object?>("AnimatedSource", typeof(ImageBehavior));

    static ImageBehavior()
    {
        AnimatedSourceProperty.Changed.AddClassHandler<Image>((image, e) => image.Source = Load(e.NewValue));
    }

    public static object? GetAnimatedSource(Image image) => image.GetValue(AnimatedSourceProperty);

    public static void SetAnimatedSource(Image image, object? value) => image.SetValue(AnimatedSourceProperty, value);

    /// <summary>Loads the image's first frame through the asset loader; null when there is no source.</summary>
    private static Bitmap? Load(object? source)
    {
        var uri = source switch
        {
            Uri u => u,
            string { Length: > 0 } s => new Uri(s, UriKind.RelativeOrAbsolute),
            _ => null
        };
        if (uri == null)
        {
            return null;
        }

        using var stream = AssetLoader.Open(uri);
        return new Bitmap(stream);
    }
}
