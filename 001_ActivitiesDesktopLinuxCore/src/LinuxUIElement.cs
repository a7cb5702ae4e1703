using Activities.Desktop.Core;
using Activities.Desktop.Enums;
using BR.Core;
using Desktop.Core.Mouse;
using EVVIVIO.X11;
using EVVIVIO.X11.SafeHandles;
using Evvivio.Common.Extensions;
using Splat;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    [SupportedOSPlatform("linux")]
    public class LinuxUIElement : UIElement, IEquatable<LinuxUIElement>
    {
        #region Fields

        private const string NullObjectPath = "/org/a11y/atspi/null";
        private const string FocusActionName = "SetFocus";
        private const string ClickActionName = "Press";

        private const uint ElementEnabledState = 8;
        private const uint ElementOffScreenState = 30;

        private readonly IAccessible _element;

        private readonly Lazy<Task<IComponent>> _componentLazy;
        private readonly Lazy<Task<IAction>> _actionLazy;
        private readonly Lazy<Task<IText>> _textLazy;
        private readonly Lazy<Task<IEditableText>> _editableTextLazy;

        private readonly Lazy<Task<uint[]>> _stateLazy;
        private readonly Lazy<Task<string[]>> _interfacesLazy;

        private readonly LinuxApplication _application;
        private readonly IMouseEmulator _emulator = Locator.Current.GetRequiredService<IMouseEmulator>();
        private readonly IHighliter _highlighter = Locator.Current.GetService<IHighliter>();

        /// <summary>
        /// Names reported by GetPropertyNames. RoleName is left out even though
        /// GetPropertyValueAsync can read it.
        /// </summary>
        internal static readonly List<string> propertyNames = new() { nameof(Name), nameof(AccessibleId), nameof(Index) };

        #endregion

        #region Constructors and Destructors

        public LinuxUIElement(LinuxApplication application, ObjectPath path)
        {
            _application = application;
            // Wraps the application's existing connection and bus name, so no separate bus
            // connection is owned by this element.
            var connection = new AccessibilityBusConnection(application.Connection, application.BusName);
            _element = connection.CreateAccessible(path);
            // Each Lazy caches its task, so the interface list and state are queried over the bus
            // once per instance. They stay a snapshot of that first query for the life of this
            // object. A faulted task is cached too, so a missing interface throws again on every
            // later use.
            _interfacesLazy = new Lazy<Task<string[]>>(() => _element.GetInterfacesAsync());
            _stateLazy = new Lazy<Task<uint[]>>(() => _element.GetStateAsync());
            _actionLazy = new Lazy<Task<IAction>>(CreateActionAsync);
            _componentLazy = new Lazy<Task<IComponent>>(CreateComponentAsync);
            _textLazy = new Lazy<Task<IText>>(CreateTextAsync);
            _editableTextLazy = new Lazy<Task<IEditableText>>(CreateEditableTextAsync);
        }


        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this element is enabled.
        /// </summary>
        public override bool IsEnabled => HasState(_stateLazy.Value.GetAwaiter().GetResult(), ElementEnabledState);

        /// <summary>
        /// Gets a value indicating whether this element is off screen.
        /// </summary>
        public override bool IsOffScreen => !HasState(_stateLazy.Value.GetAwaiter().GetResult(), ElementOffScreenState);

        /// <summary>
        /// Gets the states of the element asynchronously.
        /// </summary>
        public Task<uint[]> GetStateAsync()
        {
            return _stateLazy.Value.OffBusThread();
        }

        /// <summary>
        /// Gets a value indicating whether this element is off screen asynchronously.
        /// </summary>
        public async Task<bool> IsOffScreenAsync()
        {
            return !HasState(await _stateLazy.Value.OffBusThread().ConfigureAwait(false), ElementOffScreenState);
        }

        /// <summary>
        /// The states are a bitmask of 32-bit words: state n is bit n % 32 of word n / 32.
        /// </summary>
        private static bool HasState(uint[] states, uint state)
            => state / 32 < states.Length && (states[state / 32] & (1u << (int)(state % 32))) != 0;

        /// <summary>
        /// Gets the Native Window Handle associated with this element.
        /// </summary>
        public override IntPtr NWHandle => (nint)_application.XWindow.Value.Value;

        /// <summary>
        /// Gets the X11 window associated with this object element.
        /// </summary>
        public Window XWindow => _application.XWindow;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Clicks on the element.
        /// </summary>
        /// <param name="clickType">The type of mouse click to perform.</param>
        /// <param name="focusBeforeClick">Indicating whether to focus on the element before clicking.</param>
        /// <param name="offsetX">Deprecated. Mouse click will be performed on the Action interface.</param>
        /// <param name="offsetY">Deprecated. Mouse click will be performed on the Action interface.</param>
        public override void Click(MouseClickType clickType = MouseClickType.LeftClick, bool focusBeforeClick = true,
            int offsetX = 50, int offsetY = 50)
        {
            // The synchronous members block on the async versions. The async paths use
            // ConfigureAwait(false) so that continuations do not need the blocked thread.
            ClickAsync(clickType, focusBeforeClick, offsetX, offsetY).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sets the focus on the element.
        /// </summary>
        public override void Focus()
        {
            FocusAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs a mouse hover action on the element.
        /// </summary>
        public override void HoverOn()
        {
            // The cursor is moved to the element's top-left corner in screen coordinates, not its
            // center; GetRectangle reads those for GTK 4 as well.
            var rectangle = GetRectangle();
            var location = new Point(rectangle.X, rectangle.Y);
            _emulator.MoveCursorTo(location);
        }

        public override bool Exist()
        {
            return true;
        }

        #region Text Methods

        /// <summary>
        /// Retrieves the text associated with the element.
        /// </summary>
        public override string GetText()
        {
            return GetTextAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Enters the specified text into the Element.
        /// </summary>
        /// <param name="text">The text to enter.</param>
        public override void EnterText(string text)
        {
            var editableText = _editableTextLazy.Value.GetAwaiter().GetResult() ??
                               throw new InvalidOperationException("Interface can not be null");
            // Inserts at offset 0, so the new text goes before any existing content.
            editableText.InsertTextAsync(0, text, text.Length).GetAwaiter().GetResult();
        }

        #endregion

        #region Highlight Methods

        /// <summary>
        /// Highlights the element.
        /// </summary>
        /// <param name="milliseconds">The duration of the highlight in milliseconds.</param>
        public override void Highlight(int milliseconds = 0)
        {
            // Does nothing when no highlighter is registered, because GetService then yields null.
            _highlighter?.Show(GetRectangle(), GetProperty(nameof(RoleName)) ?? string.Empty, milliseconds);
        }

        #endregion

        #region Rectangle Methods

        /// <summary>
        /// Gets the rectangle associated with the element.
        /// </summary>
        /// <returns>The rectangle as a <see cref="Rectangle"/> object.</returns>
        public override Rectangle GetRectangle()
        {
            return GetRectangleAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the bounding rectangle of the element asynchronously.
        /// </summary>
        /// <returns>The bounding rectangle of the element.</returns>
        public async Task<Rectangle> GetRectangleAsync()
        {
            var component = await _componentLazy.Value.ConfigureAwait(false);

            // GTK 4 reports extents only relative to the window. The window's on-screen origin
            // from X11 is added to make screen coordinates. For example, a window at (100, 50) and
            // an offset of (10, 20) give (110, 70).
            if (_application.Toolkit == ToolkitType.Gtk4)
            {
                var (xOffset, yOffset, width, height) =
                    await component.GetExtentsAsync((uint)CoordType.ATSPI_COORD_TYPE_WINDOW).OffBusThread().ConfigureAwait(false);

                // A separate X display connection is opened for each call, and the using
                // declaration closes it when the method returns.
                using var display = XLib.XOpenDisplay();
                
                var rootWindow = XLib.XDefaultRootWindow(display);
                var geometry = _application.XWindow.GetVisibleGeometry(display, rootWindow);
                return new Rectangle(geometry.X + xOffset, geometry.Y + yOffset, width, height);
            }
            else
            {
                var (x, y, width, height) =
                    await component.GetExtentsAsync((uint)CoordType.ATSPI_COORD_TYPE_SCREEN).OffBusThread().ConfigureAwait(false);

                return new Rectangle(x, y, width, height);
            }
        }

        #endregion

        #region XPath Methods

        /// <summary>
        /// Gets the XPath to the element.
        /// </summary>
        /// <returns>The XPath to the element as a string.</returns>
        public override string GetXPathToElement()
        {
            return AccessibleXpathBuilder.GetXPathToElementAsync(this).GetAwaiter().GetResult();
        }

        #endregion

        #region Children and Parent Methods

        /// <summary>
        /// Gets the child elements of this UI element.
        /// </summary>
        public override List<UIElement> GetChildElements()
        {
            return GetChildrenAsync().GetAwaiter().GetResult().Cast<UIElement>().ToList();
        }
        
        /// <summary>
        /// Gets the parent of this UI element.
        /// </summary>
        public override UIElement GetParent()
        {
            return GetParentAsync().GetAwaiter().GetResult();
        }

        public async Task<LinuxUIElement> GetParentAsync()
        {
            var (_, path) = await _element.GetParentAsync().OffBusThread().ConfigureAwait(false);
            // A parent path equal to the null object or to this element's own path means there is
            // no parent, and null is returned.
            return string.Equals(path, NullObjectPath, StringComparison.Ordinal) ||
                   string.Equals(path, _element.Path, StringComparison.Ordinal)
                ? null
                : new LinuxUIElement(_application, path);
        }

        #endregion

        #region Scroll Methods

        /// <summary>
        /// Scrolls the element in a specified direction by a specified percentage.
        /// </summary>
        /// <param name="scrollDirection">The direction in which to scroll.</param>
        /// <param name="scrollPercent">The percentage by which to scroll.</param>
        /// <exception cref="NotImplementedException">Always thrown, as this method is not implemented.</exception>
        public override void Scroll(ScrollDirection scrollDirection, double scrollPercent)
        {
            throw new NotImplementedException();
        }

        #endregion

        public async Task<LinuxUIElement> GetMainFrameAsync()
        {
            var root = _element;
            var (_, path) = await root.GetParentAsync().ConfigureAwait(false);
            // Walks up the tree until the parent is the null path or the element itself, both of
            // which mark the top. The first child of that top object is then returned.
            while (!(string.Equals(path, NullObjectPath, StringComparison.Ordinal) ||
                     string.Equals(path, root.Path, StringComparison.Ordinal)))
            {
                root = new Accessible(root.Service, path);
                (_, path) = await root.GetParentAsync().ConfigureAwait(false);
            }

            (_, path) = await root.GetChildAtIndexAsync(0).OffBusThread().ConfigureAwait(false);
            return new LinuxUIElement(_application, path);
        }

        /// <summary>
        /// Releases the resources used by the LinuxUIElement object.
        /// </summary>
        public override void Dispose()
        {
            // There is nothing to do since resources are managed by a LinuxApplication object.
        }

        #endregion

        #region Public Methods

        protected override string GetPropertyValue(string propertyName)
        {
            return GetPropertyValueAsync(propertyName).GetAwaiter().GetResult();
        }

        protected override IEnumerable<string> GetPropertyNames()
        {
            return propertyNames;
        }

        internal async Task<List<LinuxUIElement>> GetChildrenAsync()
        {
            var obtainedChildren = await _element.GetChildrenAsync().ConfigureAwait(false);

            // Item2 of each child tuple is its object path. Every call builds new wrapper
            // instances that share this element's application.
            return obtainedChildren.Select(child => new LinuxUIElement(_application, child.Item2))
                .ToList();
        }

        internal async Task<string> GetPropertyValueAsync(string propertyName)
        {
            // RoleName is accepted here even though it is not in propertyNames. Any other name
            // throws ArgumentOutOfRangeException.
            return propertyName switch
            {
                nameof(Name) => await _element.GetNameAsync().ConfigureAwait(false),
                nameof(AccessibleId) => await _element.GetAccessibleIdAsync().ConfigureAwait(false),
                nameof(Index) => (await _element.GetIndexInParentAsync().ConfigureAwait(false)).ToString(),
                nameof(RoleName) => await _element.GetRoleNameAsync().ConfigureAwait(false),
                _ => throw new ArgumentOutOfRangeException(nameof(propertyName), propertyName, null)
            };
        }

        #endregion

        #region Helper Methods

        private async Task<IAction> CreateActionAsync()
        {
            var interfaces = await _interfacesLazy.Value.ConfigureAwait(false);
            if (!interfaces.Contains("org.a11y.atspi.Action"))
            {
                throw new InvalidOperationException("The element does not implement the action interface.");
            }

            return _element.Service.CreateAction(_element.Path);
        }

        private async Task<IComponent> CreateComponentAsync()
        {
            var interfaces = await _interfacesLazy.Value.ConfigureAwait(false);
            if (!interfaces.Contains("org.a11y.atspi.Component"))
            {
                throw new InvalidOperationException("The element does not implement the component interface.");
            }

            return _element.Service.CreateComponent(_element.Path);
        }

        private async Task<IText> CreateTextAsync()
        {
            var interfaces = await _interfacesLazy.Value.ConfigureAwait(false);
            return interfaces.Contains("org.a11y.atspi.Text")
                ? _element.Service.CreateText(_element.Path)
                : null;
        }

        private async Task<IEditableText> CreateEditableTextAsync()
        {
            var interfaces = await _interfacesLazy.Value.ConfigureAwait(false);
            if (!interfaces.Contains("org.a11y.atspi.EditableText"))
            {
                throw new InvalidOperationException("The element does not implement the editable text interface.");
            }

            return _element.Service.CreateEditableText(_element.Path);
        }

        #region Xlib Methods

        private async Task ClickAsync(MouseClickType clickType, bool focusBeforeClick, int offsetX,
            int offsetY)
        {

            // Action names are read before focusing, so focusing cannot change which index is used
            // for the click.
            var action = await _actionLazy.Value.ConfigureAwait(false);
            var nActions = await action.GetNActionsAsync().ConfigureAwait(false);
            var actionNames = await Enumerable.Range(0, nActions)
                .ToAsyncEnumerable()
                .SelectAwait(async i => await action.GetNameAsync(i).ConfigureAwait(false))
                .ToListAsync().ConfigureAwait(false);

            if (focusBeforeClick)
            {
                await FocusAsync().ConfigureAwait(false);
            }


            // When the element exposes exactly one action, that action is used whatever its name.
            // Otherwise the one named "Press" is chosen, else the first, which is the default one.
            var clickActionIndex = actionNames.Count == 1 ? 0 : Math.Max(0, actionNames.IndexOf(ClickActionName));
            await action.DoActionAsync(clickActionIndex).ConfigureAwait(false);
        }

        #endregion

        #region Xtext Methods

        private async Task<string> GetTextAsync()
        {
            var text = await _textLazy.Value.ConfigureAwait(false);

            // Fallback to name if text is not supported.
            if (text is null)
            {
                return await _element.GetNameAsync().ConfigureAwait(false);
            }

            // Reads the whole text, from offset 0 up to the reported character count.
            var textLength = await text.GetCharacterCountAsync().ConfigureAwait(false);
            return await text.GetTextAsync(0, textLength).ConfigureAwait(false);
        }

        #endregion

        #region XFocus methods

        private async Task FocusAsync()
        {
            var action = await _actionLazy.Value.ConfigureAwait(false);
            var component = await _componentLazy.Value.ConfigureAwait(false);

            var nActions = await action.GetNActionsAsync().ConfigureAwait(false);
            // -1 when no action is named "SetFocus": another action, such as a click, is not run
            // in its place.
            var focusActionIndex = await Enumerable.Range(0, nActions)
                .ToAsyncEnumerable()
                .Where(async (i, _) => await action.GetNameAsync(i).ConfigureAwait(false) == FocusActionName)
                .DefaultIfEmpty(-1)
                .FirstAsync().ConfigureAwait(false);

            // Both the component and the action interface are required here. If either is absent,
            // its lazy factory throws InvalidOperationException before any focus is attempted.
            await component.GrabFocusAsync().ConfigureAwait(false);
            if (focusActionIndex >= 0)
            {
                await action.DoActionAsync(focusActionIndex).ConfigureAwait(false);
            }
        }
        #endregion

        #region Equality methods

        public bool Equals(LinuxUIElement other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two instances wrapping the same bus object compare equal because path and
            // destination are compared as values. References are not compared.
            return _element.Path.ToString() == other._element.Path.ToString() &&
                   _element.Service.Destination == other._element.Service.Destination;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type must match, so instances of derived types are never equal to a
            // LinuxUIElement.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LinuxUIElement)obj);
        }

        public override int GetHashCode()
        {
            // The same values as Equals compares, so that equal elements hash alike.
            return HashCode.Combine(_element.Path.ToString(), _element.Service.Destination);
        }

        public static bool operator ==(LinuxUIElement left, LinuxUIElement right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LinuxUIElement left, LinuxUIElement right)
        {
            return !Equals(left, right);
        }

        #endregion

        #endregion
    }
}
