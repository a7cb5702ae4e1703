/*
 * Proxy for the AT-SPI Selection interface on one accessible object. Calls that act on one child
 * send a single int32 index, and calls that act on the whole selection send no arguments. Of the
 * Selection interface calls, all but GetSelectedChild decode a bool reply. The NSelectedChildren
 * property is read through Properties.Get and GetAll, written through Properties.Set, and watched
 * through PropertiesChanged, whose body ReadProperties and ReadInvalidated split.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System;
using System.Collections.Generic;
using Tmds.DBus.Protocol;
using System;

namespace Activities.Desktop.Linux.Core
{
    internal class Selection : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Selection";

        public Selection(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}

        /// <summary>
        /// Returns the selected child as a bus name and object path read by ReadMessage_rsoz; the
        /// index is sent unchanged as an int32, with no range check here. The static lambda
        /// receives this object as state.
        /// </summary>
        public Task<(string Name, ObjectPath Path)> GetSelectedChildAsync(int selectedChildIndex)
        {
            // GetSelectedChild method
            return Connection.CallMethodAsync(CreateGetSelectedChildMessage(), static (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetSelectedChildMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "GetSelectedChild");
                writer.WriteInt32(selectedChildIndex);
                return writer.CreateMessage();
            }
        }

        public Task<bool> SelectChildAsync(int childIndex)
        {
            // SelectChild method
            return Connection.CallMethodAsync(CreateSelectChildMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateSelectChildMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "SelectChild");
                writer.WriteInt32(childIndex);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends the DeselectSelectedChild member, not DeselectChild; both write one int32 and read
        /// a bool, so only the member name tells them apart on the wire.
        /// </summary>
        public Task<bool> DeselectSelectedChildAsync(int selectedChildIndex)
        {
            // DeselectSelectedChild method
            return Connection.CallMethodAsync(CreateDeselectSelectedChildMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateDeselectSelectedChildMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "DeselectSelectedChild");
                writer.WriteInt32(selectedChildIndex);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The bool comes straight from the reply body via ReadMessage_b; nothing is cached, so
        /// each call is a bus round trip.
        /// </summary>
        public Task<bool> IsChildSelectedAsync(int childIndex)
        {
            // IsChildSelected method
            return Connection.CallMethodAsync(CreateIsChildSelectedMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateIsChildSelectedMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "IsChildSelected");
                writer.WriteInt32(childIndex);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// SelectAll and ClearSelection send an empty body, using the default signature, and decode
        /// the bool reply.
        /// </summary>
        public Task<bool> SelectAllAsync()
        {
            // SelectAll method
            return Connection.CallMethodAsync(CreateSelectAllMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateSelectAllMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "SelectAll");
                return writer.CreateMessage();
            }
        }

        public Task<bool> ClearSelectionAsync()
        {
            // ClearSelection method
            return Connection.CallMethodAsync(CreateClearSelectionMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateClearSelectionMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "ClearSelection");
                return writer.CreateMessage();
            }
        }

        public Task<bool> DeselectChildAsync(int childIndex)
        {
            // DeselectChild method
            return Connection.CallMethodAsync(CreateDeselectChildMessage(), static (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateDeselectChildMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "DeselectChild");
                writer.WriteInt32(childIndex);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Properties.Set with the interface name, the property name and a variant written as
        /// signature "i" then the int32; the reply has no body, so no reader is passed.
        /// </summary>
        public Task SetNSelectedChildrenAsync(int value)
        {
            // Set NSelectedChildren property
            return Connection.CallMethodAsync(CreateSetNSelectedChildrenMessage());

            MessageBuffer CreateSetNSelectedChildrenMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("NSelectedChildren");
                writer.WriteSignature("i"u8);
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Reads NSelectedChildren through Properties.Get; ReadMessage_v_i consumes the variant
        /// signature "i" before the value.
        /// </summary>
        public Task<int> GetNSelectedChildrenAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedChildren"), static (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// The GetAll reply goes through ReadMessage_ad4o, so NSelectedChildren is set in the
        /// result only if the service included it.
        /// </summary>
        public Task<SelectionProperties> GetPropertiesAsync()
            => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), static (Message m, object? s) => ReadMessage_ad4o(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// Typed wrapper over the base PropertiesChanged watcher that decodes each signal with
        /// ReadMessage_e.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<SelectionProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync(Interface, static (Message m, object? s) => ReadMessage_e(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Walks the a{sv} dictionary one entry at a time, each entry being a name and a variant.
        /// NSelectedChildren is read as an int32 variant and, when changedList is given, recorded
        /// as changed; any other name has its variant skipped so that the next entry starts at the
        /// right place.
        /// </summary>
        private static SelectionProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            var properties = new SelectionProperties();
            // Dictionary entries align like structs, hence DBusType.Struct; HasNext stops at the
            // end position this returns.
            var headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                if (reader.ReadString() == "NSelectedChildren")
                {
                    reader.ReadSignature("i"u8);
                    properties.NSelectedChildren = reader.ReadInt32();
                    changedList?.Add("NSelectedChildren");
                }
                else
                {
                    // Skipping the value keeps the reader in step; without it, the next key read
                    // would start inside this variant.
                    reader.ReadVariantValue();
                }
            }
            return properties;
        }

        internal static SelectionProperties ReadMessage_ad4o(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        /// <summary>
        /// Decodes a PropertiesChanged body in its fixed order: interface name, changed dictionary,
        /// invalidated names.
        /// </summary>
        internal static PropertyChanges<SelectionProperties> ReadMessage_e(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The leading interface name is read and discarded so the reader reaches the
            // dictionary.
            reader.ReadString();
            var changedList = new List<string>();
            // ReadProperties runs before ReadInvalidated because C# evaluates arguments left to
            // right, which matches the body order. Example: changed {NSelectedChildren: 3} with no
            // invalidated names gives NSelectedChildren = 3, changed ["NSelectedChildren"] and an
            // empty invalidated array.
            return new PropertyChanges<SelectionProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadInvalidated(ref reader));
        }

        /// <summary>
        /// Keeps only NSelectedChildren from the invalidated array, and other names are read and
        /// dropped; for ["NSelectedChildren", "Other"] the result is ["NSelectedChildren"].
        /// </summary>
        internal static string[] ReadInvalidated(ref Reader reader)
        {
            List<string>? invalidatedList = null;
            var invalidatedEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(invalidatedEnd))
            {
                // Created on the first element, so an empty array allocates no list.
                invalidatedList ??= new List<string>();
                if (reader.ReadString() == "NSelectedChildren")
                {
                    invalidatedList.Add("NSelectedChildren");
                }
            }
            // No elements returns the shared empty array, while elements with no match return a
            // new zero-length array.
            return invalidatedList?.ToArray() ?? global::System.Array.Empty<string>();
        }
    }
}
