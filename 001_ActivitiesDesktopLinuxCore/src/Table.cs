/*
 * Wraps the AT-SPI table accessibility interface on D-Bus as async calls. Each public method
 * builds one message addressed to Service.Destination at Path, hands it to
 * Connection.CallMethodAsync and returns the task for the reply. Table operations go out as method
 * calls on the Interface name; setters wrap a value in an org.freedesktop.DBus.Properties Set
 * call; getters use the base class's property-message helpers. Reply readers get this object
 * through the state argument instead of capturing it. ReadProperties decodes the property
 * dictionary for both GetAll replies and PropertiesChanged signals, and the signal path also
 * records which known properties changed or were invalidated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Holds no state of its own: the connection, service and object path come from the base class,
    /// so one instance speaks for one table object on one bus.
    /// </summary>
    internal class Table : AccessibilityBaseObject
    {
        /// <summary>
        /// Used both as the interface in method-call headers and as the first string argument of
        /// Properties Set and Get, so a property is looked up under the same interface that its
        /// methods use.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Table";
        /// <summary>
        /// Passes the connection and object path to the base class; no request is sent until a
        /// method is called.
        /// </summary>
        public Table(AccessibilityBusConnection service, Tmds.DBus.Protocol.ObjectPath path) : base(service, path)
        {
        }
        /// <summary>
        /// Sends GetAccessibleAt with a row and column and decodes the reply as a (so) struct, a
        /// string plus an object path, through ReadMessage_rsoz.
        /// </summary>
        public Task<(string, ObjectPath)> GetAccessibleAtAsync(int row, int column)
        {
            // The reader delegate receives this instance as the state object and casts it back, so
            // the lambda captures nothing. CreateMessage() runs right away as an argument, before
            // the call is sent.
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                // The signature "ii" must match the two WriteInt32 calls that follow, in count and
                // order; if they disagree, the body no longer matches its declared signature.
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetAccessibleAt", signature: "ii");
                writer.WriteInt32(row);
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends GetIndexAt with a row and column and reads a single Int32 reply through
        /// ReadMessage_i.
        /// </summary>
        public Task<int> GetIndexAtAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetIndexAt", signature: "ii");
                writer.WriteInt32(row);
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends GetRowAtIndex with one Int32 index and reads a single Int32 reply; the signature
        /// "i" matches its one argument.
        /// </summary>
        public Task<int> GetRowAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRowAtIndex", signature: "i");
                writer.WriteInt32(index);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same shape as GetRowAtIndexAsync, but calls GetColumnAtIndex.
        /// </summary>
        public Task<int> GetColumnAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetColumnAtIndex", signature: "i");
                writer.WriteInt32(index);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends GetRowDescription for one row and decodes the reply as a string through
        /// ReadMessage_s.
        /// </summary>
        public Task<string> GetRowDescriptionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRowDescription", signature: "i");
                writer.WriteInt32(row);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same shape as GetRowDescriptionAsync, but calls GetColumnDescription with a column
        /// number.
        /// </summary>
        public Task<string> GetColumnDescriptionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetColumnDescription", signature: "i");
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends GetRowExtentAt with row then column, in that order, and reads an Int32 reply.
        /// </summary>
        public Task<int> GetRowExtentAtAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRowExtentAt", signature: "ii");
                writer.WriteInt32(row);
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same as GetRowExtentAtAsync apart from the member name GetColumnExtentAt.
        /// </summary>
        public Task<int> GetColumnExtentAtAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetColumnExtentAt", signature: "ii");
                writer.WriteInt32(row);
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends GetRowHeader for one row and decodes a (so) struct reply, as GetAccessibleAtAsync
        /// does.
        /// </summary>
        public Task<(string, ObjectPath)> GetRowHeaderAsync(int row)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRowHeader", signature: "i");
                writer.WriteInt32(row);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Column version of GetRowHeaderAsync; it sends GetColumnHeader.
        /// </summary>
        public Task<(string, ObjectPath)> GetColumnHeaderAsync(int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetColumnHeader", signature: "i");
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Takes no arguments, so the header is written without a signature and the body stays
        /// empty; the reply is read as an Int32 array through ReadMessage_ai.
        /// </summary>
        public Task<int[]> GetSelectedRowsAsync()
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_ai(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetSelectedRows");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same as GetSelectedRowsAsync, but calls GetSelectedColumns.
        /// </summary>
        public Task<int[]> GetSelectedColumnsAsync()
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_ai(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetSelectedColumns");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends IsRowSelected for one row and decodes a boolean reply through ReadMessage_b.
        /// </summary>
        public Task<bool> IsRowSelectedAsync(int row)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "IsRowSelected", signature: "i");
                writer.WriteInt32(row);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Column version of IsRowSelectedAsync.
        /// </summary>
        public Task<bool> IsColumnSelectedAsync(int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "IsColumnSelected", signature: "i");
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Asks about a single cell, sending row then column under the signature "ii", and reads a
        /// boolean reply.
        /// </summary>
        public Task<bool> IsSelectedAsync(int row, int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "IsSelected", signature: "ii");
                writer.WriteInt32(row);
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends AddRowSelection and returns the boolean that the remote side puts in its reply.
        /// </summary>
        public Task<bool> AddRowSelectionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "AddRowSelection", signature: "i");
                writer.WriteInt32(row);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Column version of AddRowSelectionAsync.
        /// </summary>
        public Task<bool> AddColumnSelectionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "AddColumnSelection", signature: "i");
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends RemoveRowSelection for one row and returns the boolean reply.
        /// </summary>
        public Task<bool> RemoveRowSelectionAsync(int row)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "RemoveRowSelection", signature: "i");
                writer.WriteInt32(row);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Column version of RemoveRowSelectionAsync.
        /// </summary>
        public Task<bool> RemoveColumnSelectionAsync(int column)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "RemoveColumnSelection", signature: "i");
                writer.WriteInt32(column);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends one Int32 index and decodes a reply of a boolean, four Int32 values and a boolean,
        /// returned as a tuple in that wire order through ReadMessage_biiiib.
        /// </summary>
        public Task<(bool, int, int, int, int, bool)> GetRowColumnExtentsAtIndexAsync(int index)
        {
            return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_biiiib(m, (AccessibilityBaseObject)s!), this);
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: Interface, member: "GetRowColumnExtentsAtIndex", signature: "i");
                writer.WriteInt32(index);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Sends no table method; it calls org.freedesktop.DBus.Properties.Set on the same object.
        /// The task comes from the overload with no reader, so no reply value is returned.
        /// </summary>
        public Task SetNRowsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                // Set takes "ssv": the interface name, the property name, then a variant holding
                // the value.
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("NRows");
                // A variant is written as its own signature followed by the value, so "i" here
                // must match the WriteInt32 below it.
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same Set sequence as SetNRowsAsync, with the property name NColumns.
        /// </summary>
        public Task SetNColumnsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("NColumns");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Writes the Caption property as a variant whose signature is "(so)"; WriteType_rsoz must
        /// write exactly one string and one object path to match it.
        /// </summary>
        public Task SetCaptionAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("Caption");
                writer.WriteSignature("(so)");
                WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Same as SetCaptionAsync, but for the Summary property.
        /// </summary>
        public Task SetSummaryAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("Summary");
                writer.WriteSignature("(so)");
                WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Properties Set for NSelectedRows with an Int32 variant, in the same order as
        /// SetNRowsAsync.
        /// </summary>
        public Task SetNSelectedRowsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("NSelectedRows");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Properties Set for NSelectedColumns, built as in SetNRowsAsync.
        /// </summary>
        public Task SetNSelectedColumnsAsync(int value)
        {
            return Connection.CallMethodAsync(CreateMessage());
            MessageBuffer CreateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
                writer.WriteString(Interface);
                writer.WriteString("NSelectedColumns");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Builds the property Get through CreateGetPropertyMessage and unwraps the variant reply
        /// as an Int32 through ReadMessage_v_i.
        /// </summary>
        public Task<int> GetNRowsAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NRows"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);

        public Task<int> GetNColumnsAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NColumns"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// Reads Caption and unwraps the variant reply as a (so) struct through ReadMessage_v_rsoz.
        /// </summary>
        public Task<(string, ObjectPath)> GetCaptionAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Caption"), (Message m, object? s) => ReadMessage_v_rsoz(m, (AccessibilityBaseObject)s!), this);

        public Task<(string, ObjectPath)> GetSummaryAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Summary"), (Message m, object? s) => ReadMessage_v_rsoz(m, (AccessibilityBaseObject)s!), this);

        public Task<int> GetNSelectedRowsAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedRows"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);

        public Task<int> GetNSelectedColumnsAsync()
            => base.Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NSelectedColumns"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// Fetches all of the interface's properties in one GetAll call and decodes the dictionary
        /// with ReadMessage, which calls ReadProperties without a change list.
        /// </summary>
        public Task<TableProperties> GetPropertiesAsync()
            => base.Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => ReadMessage(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// Registers handler for PropertiesChanged on this interface only. Each signal is decoded
        /// by ReadMessageChanges before the handler sees it, and disposing the returned value ends
        /// the watch.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<TableProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => base.WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessageChanges(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);
        /// <summary>
        /// Reads an a{sv} dictionary into a fresh TableProperties. Keys that never appear leave
        /// their fields at their defaults. When changedList is given, each known key read is
        /// appended to it, so a signal with NRows and Caption yields the list [NRows, Caption].
        /// </summary>
        static TableProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            TableProperties props = new TableProperties();
            // Dictionary entries are aligned like structs on the wire, which is why the array is
            // opened with DBusType.Struct.
            var dict = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(dict))
            {
                var key = reader.ReadString();
                switch (key)
                {
                    case "NRows":
                        // ReadSignature checks the variant's signature against the expected "i"
                        // before the value is read, so a property sent with some other type is not
                        // read as an Int32.
                        reader.ReadSignature("i");
                        props.NRows = reader.ReadInt32();
                        changedList?.Add("NRows");
                        break;
                    case "NColumns":
                        reader.ReadSignature("i");
                        props.NColumns = reader.ReadInt32();
                        changedList?.Add("NColumns");
                        break;
                    case "Caption":
                        reader.ReadSignature("(so)");
                        props.Caption = ReadType_rsoz(ref reader);
                        changedList?.Add("Caption");
                        break;
                    case "Summary":
                        reader.ReadSignature("(so)");
                        props.Summary = ReadType_rsoz(ref reader);
                        changedList?.Add("Summary");
                        break;
                    case "NSelectedRows":
                        reader.ReadSignature("i");
                        props.NSelectedRows = reader.ReadInt32();
                        changedList?.Add("NSelectedRows");
                        break;
                    case "NSelectedColumns":
                        reader.ReadSignature("i");
                        props.NSelectedColumns = reader.ReadInt32();
                        changedList?.Add("NSelectedColumns");
                        break;
                    // Unknown keys still have their variant value consumed, so the reader reaches
                    // the next entry; without this the following key would be read from the middle
                    // of a value.
                    default:
                        reader.ReadVariantValue();
                        break;
                }

            }
            return props;
        }

        /// <summary>
        /// Decodes a GetAll reply whose body is just the property dictionary; the object parameter
        /// is unused.
        /// </summary>
        internal static TableProperties ReadMessage(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        /// <summary>
        /// Decodes a PropertiesChanged body laid out as "sa{sv}as": the interface name, the changed
        /// values, then the names of invalidated properties.
        /// </summary>
        internal static PropertyChanges<TableProperties> ReadMessageChanges(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The interface name must be read, even though it is not used, to move the reader past
            // it to the dictionary.
            string iface = reader.ReadString();
            List<string> changed = new List<string>();
            // C# evaluates arguments left to right: ReadProperties consumes the dictionary and
            // fills changed before changed.ToArray() runs, and only then does ReadPropertyNames
            // read the trailing array. Reordering these would read the body out of sequence.
            return new PropertyChanges<TableProperties>(ReadProperties(ref reader, changed), changed.ToArray(), ReadPropertyNames(ref reader));
        }

        /// <summary>
        /// Reads a string array and keeps only the six known property names, dropping others. For
        /// example, [NRows, Other, Summary] gives [NRows, Summary].
        /// </summary>
        internal static string[] ReadPropertyNames(ref Reader reader)
        {
            List<string>? properties = default;
            var array = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(array))
            {
                // The list is created on the first element only, so an empty array allocates no
                // list.
                properties ??= new List<string>();
                var value = reader.ReadString();
                // Each case adds the string literal rather than the value read, so the result
                // holds only these exact names.
                switch (value)
                {
                    case "NRows":
                        properties.Add("NRows");
                        break;
                    case "NColumns":
                        properties.Add("NColumns");
                        break;
                    case "Caption":
                        properties.Add("Caption");
                        break;
                    case "Summary":
                        properties.Add("Summary");
                        break;
                    case "NSelectedRows":
                        properties.Add("NSelectedRows");
                        break;
                    case "NSelectedColumns":
                        properties.Add("NSelectedColumns");
                        break;
                }
            }
            // Returns an empty array both when the wire array is empty and when no name matched.
            return properties?.ToArray() ?? Array.Empty<string>();
        }
    }
}
