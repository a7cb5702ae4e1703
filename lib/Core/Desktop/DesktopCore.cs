using System.Drawing;

namespace Activities.Desktop.Core
{
    /// <summary>The mouse button of a click, or <see cref="Click"/> where the button does not matter.</summary>
    public enum MouseClickType
    {
        LeftClick,
        RightClick,
        MiddleClick,
        Click
    }

    /// <summary>
    /// An element of a desktop application that a robot's steps act on: its properties, actions and
    /// place in the application's tree.
    /// </summary>
    public abstract class UIElement : VisualProvider.IVisualElement, VisualProvider.IVisualElementXPath, IDisposable
    {
        public string Name => GetProperty(nameof(Name));

        public string AccessibleId => GetProperty(nameof(AccessibleId));

        /// <summary>The position of the element among its parent's children.</summary>
        public string Index => GetProperty(nameof(Index));

        public string RoleName => GetProperty(nameof(RoleName));

        public abstract bool IsEnabled { get; }

        public abstract bool IsOffScreen { get; }

        /// <summary>The native handle of the element's window.</summary>
        public abstract IntPtr NWHandle { get; }

        public abstract void Click(MouseClickType clickType = MouseClickType.LeftClick, bool focusBeforeClick = true,
            int offsetX = 50, int offsetY = 50);

        public abstract void Focus();

        public abstract void HoverOn();

        public abstract bool Exist();

        public abstract string GetText();

        public abstract void EnterText(string text);

        public abstract void Highlight(int milliseconds = 0);

        public abstract Rectangle GetRectangle();

        public abstract string GetXPathToElement();

        public abstract List<UIElement> GetChildElements();

        public abstract UIElement GetParent();

        public abstract void Scroll(global::Activities.Desktop.Enums.ScrollDirection scrollDirection, double scrollPercent);

        public abstract void Dispose();

        /// <summary>The value of a property by its name.</summary>
        public string GetProperty(string name) => GetPropertyValue(name);

        protected abstract string GetPropertyValue(string propertyName);

        /// <summary>The names of the properties that identify the element.</summary>
        protected abstract IEnumerable<string> GetPropertyNames();
    }
}

namespace Activities.Desktop.Enums
{
    public enum ScrollDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}

namespace BR.Core
{
    /// <summary>Shows a frame around a part of the screen.</summary>
    public interface IHighliter
    {
        /// <summary>Frames <paramref name="rect"/> with <paramref name="text"/>; 0 milliseconds keeps it until the next call.</summary>
        void Show(Rectangle rect, string text, int milliseconds);
    }
}
