/*
 * Client proxy for the AT-SPI TableCell D-Bus interface on one accessibility object, addressed by
 * the base class's service destination and object path. Each public method builds a message with a
 * local function using the connection's message writer, sends it with CallMethodAsync and, where a
 * reply matters, decodes it with a static reader that receives `this` as state. Property setters
 * go through the standard org.freedesktop.DBus.Properties Set call, while getters and the watcher
 * use base-class helpers. ReadProperties is shared by the all-properties reply and by change
 * notifications, so both fill TableCellProperties the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    class TableCell : AccessibilityBaseObject
    {
        /// <summary>
        /// Used both as the header interface for the three method calls and as the first argument
        /// of Properties Set and the property helpers, so every property access is scoped to this
        /// interface.
        /// </summary>
        public const string Interface = "org.a11y.atspi.TableCell";

        public TableCell(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }

        /// <summary>
        /// Sends GetRowColumnSpan with no arguments (default signature); ReadMessage_biiii decodes
        /// the reply into a bool followed by four ints, in wire order.
        /// </summary>
        public Task<(bool, int, int, int, int)> GetRowColumnSpanAsync()
        {
            // The static lambda gets `this` through the state argument instead of capturing it,
            // and casts it back to the base type the shared readers expect.
            return Connection.CallMethodAsync(CreateGetRowColumnSpanMessage(),
                static (m, s) => ReadMessage_biiii(m, (AccessibilityBaseObject)s), this);
            MessageBuffer CreateGetRowColumnSpanMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "GetRowColumnSpan");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The reply is an array of (string, object path) structs, decoded by ReadMessage_arsoz;
        /// GetRowHeaderCellsAsync reuses the same decoder.
        /// </summary>
        public Task<(string, ObjectPath)[]> GetColumnHeaderCellsAsync()
        {
            return Connection.CallMethodAsync(CreateGetColumnHeaderCellsMessage(),
                static (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);
            MessageBuffer CreateGetColumnHeaderCellsMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "GetColumnHeaderCells");
                return writer.CreateMessage();
            }
        }

        public Task<(string, ObjectPath)[]> GetRowHeaderCellsAsync()
        {
            return Connection.CallMethodAsync(CreateGetRowHeaderCellsMessage(),
                static (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);
            MessageBuffer CreateGetRowHeaderCellsMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "GetRowHeaderCells");
                return writer.CreateMessage();
            }
        }

        // Sets the TableCell.ColumnSpan property.
        public Task SetColumnSpanAsync(int value)
        {
            // No reply reader is passed, so the Task only reports completion and the reply body is
            // not decoded.
            return Connection.CallMethodAsync(CreateSetColumnSpanMessage());
            MessageBuffer CreateSetColumnSpanMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                // The "ssv" body is interface name, property name, then a variant; per D-Bus
                // variant encoding, the inner signature written next must describe the value that
                // follows it.
                writer.WriteString(Interface);
                writer.WriteString("ColumnSpan");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        // Sets the TableCell.Position property.
        public Task SetPositionAsync((int, int) value)
        {
            return Connection.CallMethodAsync(CreateSetPositionMessage());
            MessageBuffer CreateSetPositionMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Position");
                writer.WriteSignature("(ii)");
                // Writes the tuple as a struct of two int32 values, matching the "(ii)" signature
                // just written.
                WriteType_riiz(ref writer, value);
                return writer.CreateMessage();
            }
        }

        // Sets the TableCell.RowSpan property.
        public Task SetRowSpanAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetRowSpanMessage());
            MessageBuffer CreateSetRowSpanMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("RowSpan");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        // Sets the TableCell.Table property.
        public Task SetTableAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateSetTableMessage());
            MessageBuffer CreateSetTableMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Table");
                writer.WriteSignature("(so)");
                // Writes the tuple as a struct of a string and an object path, matching "(so)".
                WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }

        // Gets the TableCell.ColumnSpan property.
        public Task<int> GetColumnSpanAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage(Interface, "ColumnSpan"),
                static (m, s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s), this);

        // Gets the TableCell.Position property.
        public Task<(int, int)> GetPositionAsync()
            => Connection.CallMethodAsync<(int, int)>(CreateGetPropertyMessage(Interface, "Position"),
                static (m, s) => ReadMessage_v_riiz(m, (AccessibilityBaseObject)s), this);

        // Gets the TableCell.RowSpan property.
        public Task<int> GetRowSpanAsync()
            => Connection.CallMethodAsync<int>(CreateGetPropertyMessage(Interface, "RowSpan"),
                static (m, s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s), this);

        // Gets the TableCell.Table property.
        public Task<(string, ObjectPath)> GetTableAsync()
            => Connection.CallMethodAsync<(string, ObjectPath)>(CreateGetPropertyMessage(Interface, "Table"),
                static (m, s) => ReadMessage_v_rsoz(m, (AccessibilityBaseObject)s), this);

        // Gets all properties.
        public Task<TableCellProperties> GetPropertiesAsync()
            => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface),
                    (m, s) => ReadMessage_TableCellProperties(m, (AccessibilityBaseObject)s), this);

        /// <summary>
        /// Returns the base helper's subscription as an IDisposable; the handler receives either an
        /// exception or changes decoded by ReadMessage_TableCellProperties_Changed.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<TableCellProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync(Interface,
                (m, s) => ReadMessage_TableCellProperties_Changed(m, (AccessibilityBaseObject)s),
                handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Reads an a{sv} dictionary. A recognized key consumes its variant signature and value
        /// into the matching field; any other key has its variant skipped so the next entry starts
        /// aligned. Fields absent from the dictionary keep their defaults. When changedList is
        /// given, each recognized key is appended in wire order, e.g. {"RowSpan": 2, "Extra": x}
        /// sets RowSpan to 2, records ["RowSpan"] and skips Extra.
        /// </summary>
        private static TableCellProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            var props = new TableCellProperties();
            // Dictionary entries are aligned like structs, hence DBusType.Struct; the returned end
            // offset bounds the HasNext loop.
            var dict_entriesEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(dict_entriesEnd))
            {
                var key = reader.ReadString();
                switch (key)
                {
                    case "ColumnSpan":
                    {
                        // The variant's signature precedes its value and must be consumed before
                        // reading the Int32.
                        reader.ReadSignature("i"u8);
                        props.ColumnSpan = reader.ReadInt32();
                        changedList?.Add("ColumnSpan");
                        break;
                    }
                    case "Position":
                    {
                        reader.ReadSignature("(ii)"u8);
                        props.Position = ReadType_riiz(ref reader);
                        changedList?.Add("Position");
                        break;
                    }
                    case "RowSpan":
                    {
                        reader.ReadSignature("i"u8);
                        props.RowSpan = reader.ReadInt32();
                        changedList?.Add("RowSpan");
                        break;
                    }
                    case "Table":
                    {
                        reader.ReadSignature("(so)"u8);
                        props.Table = ReadType_rsoz(ref reader);
                        changedList?.Add("Table");
                        break;
                    }
                    default:
                    {
                        // Skipping the whole variant is what lets unknown properties coexist with
                        // the known ones without desynchronizing the reader.
                        reader.ReadVariantValue();
                        break;
                    }
                }
            }
            return props;
        }

        /// <summary>
        /// The unused discard parameter only makes the method fit the reader delegate shape used
        /// with CallMethodAsync.
        /// </summary>
        internal static TableCellProperties ReadMessage_TableCellProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        internal static PropertyChanges<TableCellProperties> ReadMessage_TableCellProperties_Changed(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The body follows the standard PropertiesChanged layout (interface name, changed
            // dictionary, invalidated names); the interface name must be consumed first to reach
            // the dictionary.
            reader.ReadString(); // iface
            var changed = new List<string>();
            // C# evaluates arguments left to right, so ReadProperties fills `changed` before
            // changed.ToArray() runs and before ReadPropertyList reads the invalidated array;
            // reordering these arguments would pass an empty changed list or read from the wrong
            // position.
            return new PropertyChanges<TableCellProperties>(ReadProperties(ref reader, changed), changed.ToArray(), ReadPropertyList(ref reader));
        }

        /// <summary>
        /// Reads a string array and keeps only the four names this interface knows, dropping
        /// others, e.g. ["Position", "Other"] yields ["Position"]. The list is created lazily on
        /// the first element.
        /// </summary>
        internal static string[] ReadPropertyList(ref Reader reader)
        {
            List<string>? list = null;
            var elementsEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(elementsEnd))
            {
                list ??= [];
                var value = reader.ReadString();
                switch (value)
                {
                    case "ColumnSpan":
                    {
                        list.Add("ColumnSpan");
                        break;
                    }
                    case "Position":
                    {
                        list.Add("Position");
                        break;
                    }
                    case "RowSpan":
                    {
                        list.Add("RowSpan");
                        break;
                    }
                    case "Table":
                    {
                        list.Add("Table");
                        break;
                    }
                }
            }
            // Returns an empty array, never null: [] when the array had no elements, and an empty
            // list's array when every name was unknown.
            return list?.ToArray() ?? [];
        }
    }
}
