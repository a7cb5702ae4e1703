using Avalonia;
using Avalonia.Controls;

namespace Studio.Behaviors
{
    /// <summary>
    /// Maps a window mouse position into the coordinate space of the control's parent.
    /// </summary>
    internal sealed class RelativeToParentPositionProvider : TargetPositionProvider
    {
        private readonly Control _associatedObject;

        //USAGE: If want to get non-template related positioning, use TransformToVisual and Transform extensions
        //off Visual class and TopLevel.

        internal RelativeToParentPositionProvider(Control associatedObject)
        {
            _associatedObject = associatedObject;
        }

        internal override Point GetTargetPosition(Point parentWindowMousePosition)
        {
            // Falls back to the templated parent for controls created inside a template that have
            // no logical parent.
            var parent = _associatedObject?.Parent as Control ?? _associatedObject?.TemplatedParent as Control;

            if (parent is null)
            {
                return default;
            }

            //Relative to window.
            var topLevel = TopLevel.GetTopLevel(parent);

            // Returns (0,0) when the parent is not attached to a top level or the points cannot be
            // translated.
            return topLevel?.TranslatePoint(parentWindowMousePosition, parent) ?? default;
        }
    }
}
