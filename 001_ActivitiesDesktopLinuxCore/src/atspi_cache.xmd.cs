/*
 * Wraps the accessibility Cache interface of one remote object on the accessibility bus.
 * GetItemsAsync sends a GetItems request with no arguments, and the two Watch methods subscribe to
 * the AddAccessible and RemoveAccessible signals on the same destination, path and interface.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Cache : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Cache";
        public Cache(AccessibilityBusConnection service, ObjectPath path) : base(service, path) {}
        public Task<((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))[]> GetItemsAsync()
        {
            // Passes this object as reader state, which the reply delegate casts back to
            // AccessibilityBaseObject. Each returned item holds three (string, ObjectPath) pairs,
            // two ints, a string array, a string and a (uint, string, uint[]) tuple.
            return Connection.CallMethodAsync(CreateGetItemsMessage(), (m, s) => ReadMessage_arrsozrsozrsoziiassusauz(m, (AccessibilityBaseObject)s), this);
        }
        public ValueTask<IDisposable> WatchAddAccessibleAsync(Action<Exception, ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "AddAccessible", (m, s) => ReadMessage_rrsozrsozrsoziiassusauz(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
        public ValueTask<IDisposable> WatchRemoveAccessibleAsync(Action<Exception, (string, ObjectPath)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "RemoveAccessible", (m, s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), handler, emitOnCapturedContext, flags);
        MessageBuffer CreateGetItemsMessage()
        {
            var writer = Connection.GetMessageWriter();
            // A default signature means the call carries no body arguments.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetItems",
                signature: default);
            return writer.CreateMessage();
        }
    }
}
