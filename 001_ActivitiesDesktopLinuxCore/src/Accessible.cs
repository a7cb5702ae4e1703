/*
 * Wraps one accessible object on an accessibility D-Bus connection, identified by the service's
 * destination name and an object path, and turns each call into a D-Bus message. Every call builds
 * its message in a local function with the connection's message writer, then hands it to
 * Connection.CallMethodAsync. Calls that return data also pass a reply reader and this instance as
 * state. Calls to the interface's own members are written against Interface. Property writes go
 * through org.freedesktop.DBus.Properties.Set, and property reads through the Get and GetAll
 * builders, with ReadProperties and ReadInvalidated parsing GetAll replies and change signals.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Channels;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// DBus interface proxy for: org.a11y.atspi.Accessible
    /// </summary>
    internal class Accessible : AccessibilityBaseObject, IAccessible
    {
        /// <summary>
        /// Written into the header of every direct method call and as the first Properties.Set
        /// argument, and passed to the property Get, GetAll and change-watch helpers, so every
        /// request and signal filter names this one interface.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Accessible";

        /// <summary>
        /// Service supplies the destination used in every header below, and path selects which
        /// object on that destination receives the calls.
        /// </summary>
        public Accessible(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}

        // One element on the bus is one accessible, however often a proxy for it is created.
        public override bool Equals(object? obj)
            => obj is Accessible other && other.Service.Destination == Service.Destination && other.Path.ToString() == Path.ToString();

        /// <summary>
        /// Hashes the same two parts Equals compares, both with the path in string form, so two
        /// proxies that are Equal always produce the same hash and collapse to one entry in a
        /// dictionary or set.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Service.Destination, Path.ToString());

        /// <summary>
        /// Asks the remote object for the child at the given position and returns it as a (bus
        /// name, object path) pair, the same pair the constructor takes to build a proxy for that
        /// child.
        /// </summary>
        public Task<(string, ObjectPath)> GetChildAtIndexAsync(int index)
        {
            // Passing this as the state argument lets the lambda avoid capturing anything, and the
            // cast back to AccessibilityBaseObject holds because the state is always this
            // instance.
            return Connection.CallMethodAsync(CreateGetChildAtIndexMessage(index), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetChildAtIndexMessage(int index)
            {
                // A fresh writer is taken for each call, and CreateMessage turns everything
                // written into it into the buffer that CallMethodAsync sends.
                var writer = Connection.GetMessageWriter();
                // The "i" signature declares a body of one 32-bit integer and must match the
                // single WriteInt32 below. Adding or changing an argument means changing both
                // together, or the receiver reads the body with the wrong layout.
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "i",
                    member: "GetChildAtIndex");
                // The index is sent unchanged, so a negative or out-of-range value is left for the
                // remote side to reject.
                writer.WriteInt32(index);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The header has no signature because the call carries no body. The reply is an array of
        /// (bus name, path) pairs, one per child.
        /// </summary>
        public Task<(string, ObjectPath)[]> GetChildrenAsync()
        {
            return Connection.CallMethodAsync(CreateGetChildrenMessage(), (Message m, object? s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetChildrenMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetChildren");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Returns the object's position among its parent's children as a 32-bit integer, which
        /// pairs with GetChildAtIndexAsync on the parent.
        /// </summary>
        public Task<int> GetIndexInParentAsync()
        {
            return Connection.CallMethodAsync(CreateGetIndexInParentMessage(), (Message m, object? s) => ReadMessage_i(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetIndexInParentMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetIndexInParent");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Each relation in the reply is a uint relation type plus an array of (bus name, path)
        /// targets, so one relation can point at several objects.
        /// </summary>
        public Task<(uint, (string, ObjectPath)[])[]> GetRelationSetAsync()
        {
            return Connection.CallMethodAsync(CreateGetRelationSetMessage(), (Message m, object? s) => ReadMessage_aruarsozz(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetRelationSetMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetRelationSet");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Returns the role as a number, while GetRoleNameAsync and GetLocalizedRoleNameAsync below
        /// return it as text.
        /// </summary>
        public Task<uint> GetRoleAsync()
        {
            return Connection.CallMethodAsync(CreateGetRoleMessage(), (Message m, object? s) => ReadMessage_u(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetRoleMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetRole");
                return writer.CreateMessage();
            }
        }

        public Task<string> GetRoleNameAsync()
        {
            return Connection.CallMethodAsync(CreateGetRoleNameMessage(), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetRoleNameMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetRoleName");
                return writer.CreateMessage();
            }
        }

        public Task<string> GetLocalizedRoleNameAsync()
        {
            return Connection.CallMethodAsync(CreateGetLocalizedRoleNameMessage(), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetLocalizedRoleNameMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetLocalizedRoleName");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The state comes back as an array of uint words rather than a list of names, so callers
        /// must test bits within these words.
        /// </summary>
        public Task<uint[]> GetStateAsync()
        {
            return Connection.CallMethodAsync(CreateGetStateMessage(), (Message m, object? s) => ReadMessage_au(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetStateMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetState");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The attributes reply is read into a string-to-string dictionary.
        /// </summary>
        public Task<Dictionary<string, string>> GetAttributesAsync()
        {
            return Connection.CallMethodAsync(CreateGetAttributesMessage(), (Message m, object? s) => ReadMessage_aess(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetAttributesMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetAttributes");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Returns the application that owns this object as the same (bus name, path) pair used for
        /// children and parent.
        /// </summary>
        public Task<(string, ObjectPath)> GetApplicationAsync()
        {
            return Connection.CallMethodAsync(CreateGetApplicationMessage(), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetApplicationMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetApplication");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Lists the names of the interfaces the object reports, which can be checked before
        /// calling members of any of them.
        /// </summary>
        public Task<string[]> GetInterfacesAsync()
        {
            return Connection.CallMethodAsync(CreateGetInterfacesMessage(), (Message m, object? s) => ReadMessage_as(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetInterfacesMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    member: "GetInterfaces");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Property writes send Properties.Set with body "ssv": this interface's name, the property
        /// name, then a variant. The variant is written as its own signature followed by the value,
        /// so the signature string must describe exactly what is written after it. No reply reader
        /// is passed because Set returns no data.
        /// </summary>
        public Task SetNameAsync(string value)
        {
            return Connection.CallMethodAsync(CreateSetNameMessage(value));

            MessageBuffer CreateSetNameMessage(string value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Name");
                // "s" marks the variant as holding a string, matching the WriteString that
                // follows.
                writer.WriteSignature("s");
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        public Task SetDescriptionAsync(string value)
        {
            return Connection.CallMethodAsync(CreateSetDescriptionMessage(value));

            MessageBuffer CreateSetDescriptionMessage(string value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Description");
                writer.WriteSignature("s");
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// The parent is written as a struct of a bus name and an object path, which the "(so)"
        /// variant signature declares.
        /// </summary>
        public Task SetParentAsync((string, ObjectPath) value)
        {
            return Connection.CallMethodAsync(CreateSetParentMessage(value));

            MessageBuffer CreateSetParentMessage((string, ObjectPath) value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Parent");
                // The struct signature is written first so the receiver knows how to read the two
                // fields that WriteType_rsoz writes next.
                writer.WriteSignature("(so)");
                WriteType_rsoz(ref writer, value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// ChildCount is sent as a 32-bit integer variant, so the "i" signature pairs with
        /// WriteInt32 in the same way "s" pairs with WriteString in the string setters.
        /// </summary>
        public Task SetChildCountAsync(int value)
        {
            return Connection.CallMethodAsync(CreateSetChildCountMessage(value));

            MessageBuffer CreateSetChildCountMessage(int value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("ChildCount");
                writer.WriteSignature("i");
                writer.WriteInt32(value);
                return writer.CreateMessage();
            }
        }

        public Task SetLocaleAsync(string value)
        {
            return Connection.CallMethodAsync(CreateSetLocaleMessage(value));

            MessageBuffer CreateSetLocaleMessage(string value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("Locale");
                writer.WriteSignature("s");
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        public Task SetAccessibleIdAsync(string value)
        {
            return Connection.CallMethodAsync(CreateSetAccessibleIdMessage(value));

            MessageBuffer CreateSetAccessibleIdMessage(string value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("AccessibleId");
                writer.WriteSignature("s");
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        public Task SetHelpTextAsync(string value)
        {
            return Connection.CallMethodAsync(CreateSetHelpTextMessage(value));

            MessageBuffer CreateSetHelpTextMessage(string value)
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("HelpText");
                writer.WriteSignature("s");
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Property reads send Properties.Get for one named property. The reply body is a variant
        /// holding the value, so each getter passes a reader that matches that property's type:
        /// string here, a pair for Parent, an integer for ChildCount.
        /// </summary>
        public Task<string> GetNameAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Name"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetDescriptionAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Description"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<(string, ObjectPath)> GetParentAsync()
        {
            // Parent comes back wrapped in a variant as the same (bus name, path) pair that
            // SetParentAsync writes.
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Parent"), (Message m, object? s) => ReadMessage_v_rsoz(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<int> GetChildCountAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ChildCount"), (Message m, object? s) => ReadMessage_v_i(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetLocaleAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Locale"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetAccessibleIdAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "AccessibleId"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<string> GetHelpTextAsync()
        {
            return Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "HelpText"), (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// One GetAll round trip fetches every property of this interface, and ReadProperties fills
        /// an AccessibleProperties from it. Any property missing from the reply keeps the value it
        /// has in a newly constructed AccessibleProperties.
        /// </summary>
        public Task<AccessibleProperties> GetPropertiesAsync()
        {
            return Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (Message m, object? s) => ReadMessage_a_dict_sv_zz(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Watches property-change signals for this interface only, and decodes each one with
        /// ReadMessage_PropertyChanges_AccessibleProperties before calling the handler with it. The
        /// handler also takes an Exception, and emitOnCapturedContext and flags are passed through
        /// to the base watch unchanged.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<AccessibleProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => base.WatchPropertiesChangedAsync(Interface, (Message m, object? s) => ReadMessage_PropertyChanges_AccessibleProperties(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// The second parameter is unused and is there only so the method fits the reply-reader
        /// delegate shape used by CallMethodAsync.
        /// </summary>
        static internal AccessibleProperties ReadMessage_a_dict_sv_zz(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        /// <summary>
        /// Decodes a PropertiesChanged body, which holds an interface name, a dictionary of changed
        /// values and an array of invalidated names, in that order. The reader moves forward only,
        /// so these parts must be read in exactly this sequence.
        /// </summary>
        static internal PropertyChanges<AccessibleProperties> ReadMessage_PropertyChanges_AccessibleProperties(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // The interface name is read and dropped only to move the reader on to the
            // changed-values dictionary.
            reader.ReadString(); // interface
            List<string> changedList = new();
            // C# evaluates arguments left to right, so ReadProperties fills changedList before
            // changedList.ToArray() copies it, and ReadInvalidated then reads the array that
            // follows. For example, a signal changing Name and Locale with no invalidations gives
            // changed ["Name","Locale"] and invalidated [].
            return new PropertyChanges<AccessibleProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadInvalidated(ref reader));
        }

        /// <summary>
        /// Reads the array of property names whose values were dropped from a change signal,
        /// keeping only the names this interface defines. For example, ["Name","Foo","HelpText"]
        /// gives ["Name","HelpText"] and unknown names are discarded. Duplicates are kept.
        /// </summary>
        static internal string[] ReadInvalidated(ref Reader reader)
        {
            // The list is created only when the array has at least one entry, so an empty array
            // allocates nothing.
            List<string>? invalidatedList = null;
            var invalidatedArrayEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(invalidatedArrayEnd))
            {
                invalidatedList ??= new();
                // Every name is read, even ones that are not kept, so the reader always finishes
                // at the end of the array.
                switch (reader.ReadString())
                {
                    case "Name":
                        invalidatedList.Add("Name");
                        break;
                    case "Description":
                        invalidatedList.Add("Description");
                        break;
                    case "Parent":
                        invalidatedList.Add("Parent");
                        break;
                    case "ChildCount":
                        invalidatedList.Add("ChildCount");
                        break;
                    case "Locale":
                        invalidatedList.Add("Locale");
                        break;
                    case "AccessibleId":
                        invalidatedList.Add("AccessibleId");
                        break;
                    case "HelpText":
                        invalidatedList.Add("HelpText");
                        break;
                }
            }
            // A null list means the array was empty, and an empty array is returned rather than
            // null.
            return invalidatedList?.ToArray() ?? [];
        }

        /// <summary>
        /// Reads a dictionary of property name to variant into an AccessibleProperties. For each
        /// known name it reads the variant's signature and then a value of the matching type. When
        /// changedList is given, as for change signals, each name read is added to it in wire
        /// order. GetAll passes no changedList.
        /// </summary>
        private static AccessibleProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            var result = new AccessibleProperties();
            // Dictionary entries are laid out like structs on the wire, so the array is opened
            // with the struct element type.
            var arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            // An empty dictionary leaves every field at its default and changedList empty.
            while (reader.HasNext(arrayEnd))
            {
                var key = reader.ReadString();
                switch (key)
                {
                    case "Name":
                        // The variant's signature is read first so the reader is positioned on the
                        // string that follows it.
                        reader.ReadSignature("s");
                        result.Name = reader.ReadString();
                        if (changedList is not null) changedList.Add("Name");
                        break;
                    case "Description":
                        reader.ReadSignature("s");
                        result.Description = reader.ReadString();
                        if (changedList is not null) changedList.Add("Description");
                        break;
                    case "Parent":
                        // Parent's variant holds a struct of bus name and path, which
                        // ReadType_rsoz reads as a pair.
                        reader.ReadSignature("(so)");
                        result.Parent = ReadType_rsoz(ref reader);
                        if (changedList is not null) changedList.Add("Parent");
                        break;
                    case "ChildCount":
                        // ChildCount's variant is read as a 32-bit integer, matching the "i" that
                        // SetChildCountAsync writes.
                        reader.ReadSignature("i");
                        result.ChildCount = reader.ReadInt32();
                        if (changedList is not null) changedList.Add("ChildCount");
                        break;
                    case "Locale":
                        reader.ReadSignature("s");
                        result.Locale = reader.ReadString();
                        if (changedList is not null) changedList.Add("Locale");
                        break;
                    case "AccessibleId":
                        reader.ReadSignature("s");
                        result.AccessibleId = reader.ReadString();
                        if (changedList is not null) changedList.Add("AccessibleId");
                        break;
                    case "HelpText":
                        reader.ReadSignature("s");
                        result.HelpText = reader.ReadString();
                        if (changedList is not null) changedList.Add("HelpText");
                        break;
                    // Unknown properties have their variant value skipped, so the next key is read
                    // from the right position. Without this, the skipped value would be read as
                    // the next key.
                    default:
                        reader.ReadVariantValue();
                        break;
                }
            }

            // A key that appears twice overwrites the earlier value and is recorded twice in
            // changedList.
            return result;
        }
    }
}
