/*
 * Maps a mouse point in the parent window to a target's coordinates.
 */
using Avalonia;

namespace Studio.Behaviors
{
    internal abstract class TargetPositionProvider
    {
        internal abstract Point GetTargetPosition(Point parentWindowMousePosition);
    }
}
