/*
 * Gives async access to the accessibility Component interface of one remote object. It covers hit
 * testing, extents, position, size, layer, stacking order, opacity, focus, geometry changes and
 * scrolling. Every public method pairs with a private builder that writes a method-call header for
 * this object's destination, path and interface, then writes the arguments in signature order. The
 * call is sent on the shared connection and decoded by a reader that matches its return type.
 * Apart from the service and path given to the constructor, no state is kept, so calls do not
 * depend on each other and may be issued in any order.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Component : AccessibilityBaseObject, IComponent
    {
        public const string Interface = "org.a11y.atspi.Component";
        public Component(AccessibilityBusConnection service, ObjectPath path) : base(service, path) {}
        /// <summary>
        /// Sends x, y and coordType unchanged and returns the single bool from the reply.
        /// </summary>
        public Task<bool> ContainsAsync(int x, int y, uint coordType)
        {
            return Connection.CallMethodAsync(CreateContainsMessage(x, y, coordType), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// Uses the same request layout as ContainsAsync, but the reply is decoded as a (string,
        /// ObjectPath) pair instead of a bool.
        /// </summary>
        public Task<(string, ObjectPath)> GetAccessibleAtPointAsync(int x, int y, uint coordType)
        {
            return Connection.CallMethodAsync(CreateGetAccessibleAtPointMessage(x, y, coordType), (m, s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// The four ints of the reply come back as one unnamed tuple in the order the service sends
        /// them, so callers must know which element is which.
        /// </summary>
        public Task<(int, int, int, int)> GetExtentsAsync(uint coordType)
        {
            return Connection.CallMethodAsync(CreateGetExtentsMessage(coordType), (m, s) => ReadMessage_riiiiz(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// Position and size share a two-int reader, so both results are plain (int, int) tuples.
        /// </summary>
        public Task<(int, int)> GetPositionAsync(uint coordType)
        {
            return Connection.CallMethodAsync(CreateGetPositionMessage(coordType), (m, s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);
        }
        public Task<(int, int)> GetSizeAsync()
        {
            return Connection.CallMethodAsync(CreateGetSizeMessage(), (m, s) => ReadMessage_ii(m, (AccessibilityBaseObject)s), this);
        }
        public Task<uint> GetLayerAsync()
        {
            return Connection.CallMethodAsync(CreateGetLayerMessage(), (m, s) => ReadMessage_u(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// The C# name differs from the wire member GetMDIZOrder. The service matches only that
        /// string, so renaming this method leaves the call unchanged but editing the string does
        /// not. The short result corresponds to a D-Bus int16 reply.
        /// </summary>
        public Task<short> GetMdizOrderAsync()
        {
            return Connection.CallMethodAsync(CreateGetMdizOrderMessage(), (m, s) => ReadMessage_n(m, (AccessibilityBaseObject)s), this);
        }
        public Task<bool> GrabFocusAsync()
        {
            return Connection.CallMethodAsync(CreateGrabFocusMessage(), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// The reply is decoded as a double.
        /// </summary>
        public Task<double> GetAlphaAsync()
        {
            return Connection.CallMethodAsync(CreateGetAlphaMessage(), (m, s) => ReadMessage_d(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// Like the other setters and the scroll calls, this returns the service's bool reply as
        /// is, with no further check.
        /// </summary>
        public Task<bool> SetExtentsAsync(int x, int y, int width, int height, uint coordType)
        {
            return Connection.CallMethodAsync(CreateSetExtentsMessage(x, y, width, height, coordType), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        public Task<bool> SetPositionAsync(int x, int y, uint coordType)
        {
            return Connection.CallMethodAsync(CreateSetPositionMessage(x, y, coordType), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        public Task<bool> SetSizeAsync(int width, int height)
        {
            return Connection.CallMethodAsync(CreateSetSizeMessage(width, height), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        public Task<bool> ScrollToAsync(uint type)
        {
            return Connection.CallMethodAsync(CreateScrollToMessage(type), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        /// <summary>
        /// Unlike the other point methods, coordType comes first here, matching the uii signature
        /// its builder writes.
        /// </summary>
        public Task<bool> ScrollToPointAsync(uint coordType, int x, int y)
        {
            return Connection.CallMethodAsync(CreateScrollToPointMessage(coordType, x, y), (m, s) => ReadMessage_b(m, (AccessibilityBaseObject)s), this);
        }
        MessageBuffer CreateContainsMessage(int x, int y, uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            // Contains and GetAccessibleAtPoint share the iiu signature and body layout, and they
            // differ only in member name.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "Contains",
                signature: "iiu");
            // The writes must follow the signature: two int32 values, then a uint32. Reordering
            // them without updating the signature string makes the service misread the body.
            writer.WriteInt32(x);
            writer.WriteInt32(y);
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetAccessibleAtPointMessage(int x, int y, uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetAccessibleAtPoint",
                signature: "iiu");
            writer.WriteInt32(x);
            writer.WriteInt32(y);
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetExtentsMessage(uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            // A single u carries coordType, and GetPosition below uses the same layout.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetExtents",
                signature: "u");
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetPositionMessage(uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetPosition",
                signature: "u");
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetSizeMessage()
        {
            var writer = Connection.GetMessageWriter();
            // GetSize takes no coordType, unlike GetPosition, so it has no body.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetSize",
                signature: default);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetLayerMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetLayer",
                signature: default);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetMdizOrderMessage()
        {
            var writer = Connection.GetMessageWriter();
            // The member string is written in capitals and has to match the interface exactly.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetMDIZOrder",
                signature: default);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGrabFocusMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GrabFocus",
                signature: default);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetAlphaMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetAlpha",
                signature: default);
            return writer.CreateMessage();
        }
        MessageBuffer CreateSetExtentsMessage(int x, int y, int width, int height, uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            // The iiiiu signature covers four ints for x, y, width and height, then coordType,
            // which are written below in the same order.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "SetExtents",
                signature: "iiiiu");
            writer.WriteInt32(x);
            writer.WriteInt32(y);
            writer.WriteInt32(width);
            writer.WriteInt32(height);
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateSetPositionMessage(int x, int y, uint coordType)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "SetPosition",
                signature: "iiu");
            writer.WriteInt32(x);
            writer.WriteInt32(y);
            writer.WriteUInt32(coordType);
            return writer.CreateMessage();
        }
        MessageBuffer CreateSetSizeMessage(int width, int height)
        {
            var writer = Connection.GetMessageWriter();
            // SetSize has no coordType, so only width and height follow.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "SetSize",
                signature: "ii");
            writer.WriteInt32(width);
            writer.WriteInt32(height);
            return writer.CreateMessage();
        }
        MessageBuffer CreateScrollToMessage(uint type)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "ScrollTo",
                signature: "u");
            // The scroll type is the only body value, matching the u signature.
            writer.WriteUInt32(type);
            return writer.CreateMessage();
        }
        MessageBuffer CreateScrollToPointMessage(uint coordType, int x, int y)
        {
            var writer = Connection.GetMessageWriter();
            // Here coordType is the first body value, so it is written before x and y.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "ScrollToPoint",
                signature: "uii");
            writer.WriteUInt32(coordType);
            writer.WriteInt32(x);
            writer.WriteInt32(y);
            return writer.CreateMessage();
        }
    }
}
