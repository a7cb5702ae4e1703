/*
 * Base for the AT-SPI proxy types over a Tmds.DBus.Protocol connection. Each instance pairs a bus
 * service, which supplies the Connection and Destination, with one object path. Derived proxies
 * build method-call messages with the connection's writer, send them with
 * Connection.CallMethodAsync, and decode replies with the static ReadMessage_* readers below.
 * Every reader takes the reply Message plus an unused state object, so it can be wrapped in a
 * static lambda that receives this object as call state.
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
    internal class AccessibilityBaseObject : IDisposable
    {
        /// <summary>
        /// Every message built here is addressed to Service.Destination at Path, and the
        /// constructor sets both once.
        /// </summary>
        protected AccessibilityBusConnection Service { get; }
        protected Connection Connection => Service.Connection;
        public ObjectPath Path { get; }
        /// <summary>
        /// Private protected, so only derived classes in this assembly can create instances.
        /// </summary>
        private protected AccessibilityBaseObject(AccessibilityBusConnection service, ObjectPath path)
        {
            Service = service;
            Path = path;
        }

        /// <summary>
        /// Passes this object to the connection as the state argument, so a reader given here
        /// receives it as its second parameter; the returned IDisposable is the subscription
        /// handle.
        /// </summary>
        public ValueTask<IDisposable> WatchSignalAsync<T>(string sender, string @interface, ObjectPath path, string signal, MessageValueReader<T> reader, Action<Exception, T> handler, bool emitOnCapturedContext, ObserverFlags flags)
            => Connection.WatchSignalAsync(sender, @interface, path, signal, reader, handler, this, emitOnCapturedContext, flags);
        /// <summary>
        /// Subscribes to the standard PropertiesChanged signal from Service.Destination at this
        /// Path. The reader must parse the whole signal body (interface name, changed dictionary,
        /// invalidated names), as the derived ReadMessage_c and ReadMessage_e do.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync<TProperties>(string @interface, MessageValueReader<PropertyChanges<TProperties>> reader, Action<Exception, PropertyChanges<TProperties>> handler, bool emitOnCapturedContext, ObserverFlags flags)
            => Connection.WatchSignalAsync(Service.Destination, "org.freedesktop.DBus.Properties", (ObjectPath)Path, "PropertiesChanged", reader, handler, this, emitOnCapturedContext, flags);
        /// <summary>
        /// Builds a standard Properties.Get call; the reply is a variant, so it must be read with a
        /// reader that first takes the variant's inner signature, such as ReadMessage_v_s or ReadMessage_v_i.
        /// </summary>
        private protected MessageBuffer CreateGetPropertyMessage(string @interface, string property)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "ss",
                member: "Get");
            writer.WriteString(@interface);
            writer.WriteString(property);
            return writer.CreateMessage();
        }
        /// <summary>
        /// Builds a Properties.GetAll call whose reply is an a{sv} dictionary of the interface's
        /// properties; derived classes decode it with their ReadProperties helpers.
        /// </summary>
        private protected MessageBuffer CreateGetAllPropertiesMessage(string @interface)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                signature: "s",
                member: "GetAll");
            writer.WriteString(@interface);
            return writer.CreateMessage();
        }
        public void Dispose()
        {
            // there is nothing to dispose
        }

        /// <summary>
        /// ReadSignature consumes the variant's type signature, which must be "s", before the
        /// string value itself is read.
        /// </summary>
        private protected static string ReadMessage_v_s(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            reader.ReadSignature("s"u8);
            return reader.ReadString();
        }

        private protected static (int, int) ReadMessage_ii(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return (reader.ReadInt32(), reader.ReadInt32());
        }

        /// <summary>
        /// Reads four consecutive int32 values in order; the Image proxy returns them as (X, Y,
        /// Width, Height).
        /// </summary>
        private protected static (int, int, int, int) ReadMessage_riiiiz(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return (reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        private protected static (string, string)[] ReadMessage_arssz(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The element count is read first so the result can be allocated at its final size; a
            // zero count yields the shared empty array and the loop below never runs.
            var value_length = reader.ReadArrayOfStructureSize();
            var value = value_length == 0 ? Array.Empty<(string, string)>() : new (string, string)[value_length];
            // ReadArrayStart returns the array's end position and HasNext compares the reader
            // against it, so the loop reads exactly the array's bytes.
            var end = reader.ReadArrayStart(DBusType.Struct);
            var i = 0;
            while (reader.HasNext(end))
            {
                // Each struct holds two strings read in order; for a reply with two entries, i
                // takes 0 then 1 and the array is full.
                value[i] = (reader.ReadString(), reader.ReadString());
                ++i;
            }
            return value;
        }

        private protected static int ReadMessage_v_i(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // Same as ReadMessage_v_s but for an int32 variant, such as the NSelectedChildren
            // property.
            reader.ReadSignature("i"u8);
            return reader.ReadInt32();
        }

        private protected static (string, string) ReadMessage_ss(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return (reader.ReadString(), reader.ReadString());
        }

        private protected static int ReadMessage_i(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadInt32();

        private protected static bool ReadMessage_b(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadBool();

        private protected static ObjectPath ReadMessage_o(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadObjectPath();

        private protected static string[] ReadMessage_as(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadArrayOfString();

        private protected static string ReadMessage_s(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadString();

        /// <summary>
        /// Reads a string followed by an object path, the shape Selection.GetSelectedChild returns
        /// for a child reference.
        /// </summary>
        private protected static (string, ObjectPath) ReadMessage_rsoz(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return (reader.ReadString(), reader.ReadObjectPath());
        }

        private protected static ObjectPath[] ReadMessage_ao(Message message, AccessibilityBaseObject _)
            => message.GetBodyReader().ReadArrayOfObjectPath();
    }
}
