/*
 * Base for builders that fill a step's text blocks. It exposes the step shown by the
 * representation control and turns a base64 screenshot into a size-limited Image.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using BR.Logic;

namespace Studio.Controls;

internal abstract class RepresentationBuilder
{
    private protected readonly FlowchartStepRepresentation _representationControl;

    private protected RepresentationBuilder(FlowchartStepRepresentation representationControl)
    {
        _representationControl = representationControl;
    }

    public AbstractStep? Step => _representationControl.Step;

    /// <summary>
    /// Null in gives null out; malformed base64 makes Convert.FromBase64String throw. The image is
    /// at least 50 wide and high and at most its own size capped at 500, so an 800x300 bitmap gets
    /// a maximum of 500x300.
    /// </summary>
    [return: NotNullIfNotNull("base64")]
    private protected Image? GetImageFromBase64(string? base64)
    {
        if (base64 == null)
        {
            return null;
        }

        byte[] imageBytes = Convert.FromBase64String(base64);

        var memoryStream = new MemoryStream(imageBytes);

        Bitmap bitmap = new Bitmap(memoryStream);

        Image image = new Image
        {
            Source    = bitmap,
            MinHeight = 50.0,
            MinWidth  = 50.0,
            MaxHeight = Math.Min(bitmap.Size.Height, 500.0),
            MaxWidth  = Math.Min(bitmap.Size.Width, 500.0)
        };

        return image;
    }
}
