/*
 * Proxy for the AT-SPI Registry object. It registers and deregisters event listeners by name,
 * lists the registered ones, and watches the signals sent when listeners are added or removed.
 * Every call goes to the service destination and path held by the base class, and replies and
 * signal bodies are decoded with the shared base readers.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System;
using Tmds.DBus.Protocol;
using System;

namespace Activities.Desktop.Linux.Core
{
    internal class Registry : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Registry";

        public Registry(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}

        /// <summary>
        /// Register for events.
        /// </summary>
        /// <param name="event">Event string. e.g. "focus", "window:create"</param>
        /// <param name="properties">Optional properties. e.g. "left-right", "up-down"</param>
        /// <param name="appBusName">The bus name of the application to use to receive events.</param>
        public Task RegisterEventAsync(string @event, string[] properties, string appBusName)
        {
            // RegisterEvent method
            return Connection.CallMethodAsync(CreateRegisterEventMessage());

            // This is built as the argument to CallMethodAsync, and no reply reader is passed, so
            // the task only completes or faults.
            MessageBuffer CreateRegisterEventMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "sass",
                    member: "RegisterEvent");
                writer.WriteString(@event);
                // The array is written between the two strings to match the "sass" signature
                // (event name, string array, bus name); changing this order would break the
                // message against its signature.
                writer.WriteArray(properties);
                writer.WriteString(appBusName);
                return writer.CreateMessage();
            }
        }

        public Task DeregisterEventAsync(string @event)
        {
            // DeregisterEvent method
            return Connection.CallMethodAsync(CreateDeregisterEventMessage());

            MessageBuffer CreateDeregisterEventMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "s",
                    member: "DeregisterEvent");
                writer.WriteString(@event);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The reply is an array of two-string structs, decoded by ReadMessage_arssz into (Name,
        /// QualifiedName) pairs; an empty reply array gives an empty result.
        /// </summary>
        public Task<(string Name, string QualifiedName)[]> GetRegisteredEventsAsync()
        {
            // GetRegisteredEvents method
            return Connection.CallMethodAsync(CreateGetRegisteredEventsMessage(), static (Message m, object? s) => ReadMessage_arssz(m, (AccessibilityBaseObject)s!), this);

            // Uses a default signature, so GetRegisteredEvents is sent with no arguments.
            MessageBuffer CreateGetRegisteredEventsMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "GetRegisteredEvents");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Subscribes to EventListenerRegistered from the service at this path; each signal body is
        /// read as two strings, and the returned IDisposable is the subscription handle.
        /// </summary>
        public ValueTask<IDisposable> WatchEventListenerRegisteredAsync(Action<Exception?, (string EventName, string QualifiedEventName)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "EventListenerRegistered", static (Message m, object? s) => ReadMessage_ss(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Same as the registered watcher, but for EventListenerDeregistered, with the same
        /// two-string body.
        /// </summary>
        public ValueTask<IDisposable> WatchEventListenerDeregisteredAsync(Action<Exception?, (string EventName, string QualifiedEventName)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchSignalAsync(Service.Destination, Interface, Path, "EventListenerDeregistered", static (Message m, object? s) => ReadMessage_ss(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);
    }
}
