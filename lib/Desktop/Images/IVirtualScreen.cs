using System.Drawing;

namespace Images.Core;

/// <summary>The desktop as one image that parts can be captured from.</summary>
public interface IVirtualScreen
{
    /// <summary>Captures a rectangle given in screen coordinates; the part outside the screen is cut off.</summary>
    Picture GetScreenshot(Rectangle rectangle);
}
