/*
 * Exposes an accessibility text object on a D-Bus connection as a set of asynchronous calls. Each
 * public method pairs a private Create...Message builder with Connection.CallMethodAsync and a
 * delegate that reads the reply. The builder writes a method-call header and the arguments for one
 * remote member. The object itself is passed as the delegate's state and cast back inside it. Two
 * int properties can be fetched one at a time through property-get messages or together through a
 * get-all message, and one of them is written through a Properties Set call. Get-all replies and
 * change signals both pass through ReadProperties, which fills a TextProperties value from an
 * array of name-to-variant entries.
 */
using System;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Collections.Generic;
namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// Holds no fields of its own: every request is rebuilt from Service.Destination, Path and the
    /// call arguments, so nothing is cached between calls.
    /// </summary>
    internal class Text : AccessibilityBaseObject, IText
    {
        /// <summary>
        /// Passes the bus connection and object path to the base. The Connection, Service and Path
        /// members used by every builder below are reached through it.
        /// </summary>
        public Text (AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
        /// <summary>
        /// The interface name written into every method-call header here. It is also passed as the
        /// property interface for get, get-all, set and change watching, so changing it redirects
        /// all of them at once.
        /// </summary>
        public const string Interface = "org.a11y.atspi.Text";
        /// <summary>
        /// Every call follows the same pattern: build the message, send it, and decode the reply
        /// with a lambda whose state argument is this object, cast back to AccessibilityBaseObject,
        /// so the static reader needs no closure. The reply is decoded as a string and two ints,
        /// and granularity is sent untouched as a uint.
        /// </summary>
        public Task<(string, int, int)> GetStringAtOffsetAsync (int offset, uint granularity)
            => Connection.CallMethodAsync<(string, int, int)> (CreateGetStringAtOffsetMessage (offset, granularity), (Message m, object? s) => ReadMessage_sii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Sends the two offsets in the order start, end, and returns the reply decoded as a single
        /// string.
        /// </summary>
        public Task<string> GetTextAsync (int startOffset, int endOffset)
            => Connection.CallMethodAsync<string> (CreateGetTextMessage (startOffset, endOffset), (Message m, object? s) => ReadMessage_s (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// The result is the bool decoded from the reply, handed back to the caller as is.
        /// </summary>
        public Task<bool> SetCaretOffsetAsync (int offset)
            => Connection.CallMethodAsync<bool> (CreateSetCaretOffsetMessage (offset), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// The before, at and after variants differ only in the member name their builder writes.
        /// Each sends offset then type and decodes a string and two ints with the same reader.
        /// </summary>
        public Task<(string, int, int)> GetTextBeforeOffsetAsync (int offset, uint type)
            => Connection.CallMethodAsync<(string, int, int)> (CreateGetTextBeforeOffsetMessage (offset, type), (Message m, object? s) => ReadMessage_sii (m, (AccessibilityBaseObject) s !), this);

        public Task<(string, int, int)> GetTextAtOffsetAsync (int offset, uint type)
            => Connection.CallMethodAsync<(string, int, int)> (CreateGetTextAtOffsetMessage (offset, type), (Message m, object? s) => ReadMessage_sii (m, (AccessibilityBaseObject) s !), this);

        public Task<(string, int, int)> GetTextAfterOffsetAsync (int offset, uint type)
            => Connection.CallMethodAsync<(string, int, int)> (CreateGetTextAfterOffsetMessage (offset, type), (Message m, object? s) => ReadMessage_sii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// The character comes back as an int rather than a char, so a value above 0xFFFF still
        /// fits; turning it into a string is left to the caller.
        /// </summary>
        public Task<int> GetCharacterAtOffsetAsync (int offset)
            => Connection.CallMethodAsync<int> (CreateGetCharacterAtOffsetMessage (offset), (Message m, object? s) => ReadMessage_i (m, (AccessibilityBaseObject) s !), this);

        public Task<string> GetAttributeValueAsync (int offset, string attributeName)
            => Connection.CallMethodAsync<string> (CreateGetAttributeValueMessage (offset, attributeName), (Message m, object? s) => ReadMessage_s (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// The reply is decoded into a dictionary plus two ints. The same reader serves
        /// GetAttributeRunAsync.
        /// </summary>
        public Task<(Dictionary<string, string>, int, int)> GetAttributesAsync (int offset)
            => Connection.CallMethodAsync<(Dictionary<string, string>, int, int)> (CreateGetAttributesMessage (offset), (Message m, object? s) => ReadMessage_aessii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Uses the same dictionary reader as GetDefaultAttributeSetAsync; the two differ only in
        /// the remote member their builders name.
        /// </summary>
        public Task<Dictionary<string, string>> GetDefaultAttributesAsync ()
            => Connection.CallMethodAsync<Dictionary<string, string>> (CreateGetDefaultAttributesMessage (), (Message m, object? s) => ReadMessage_aess (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Returns the four ints decoded from the reply, with coordType forwarded untouched as a
        /// uint. GetRangeExtentsAsync shares this reader.
        /// </summary>
        public Task<(int, int, int, int)> GetCharacterExtentsAsync (int offset, uint coordType)
            => Connection.CallMethodAsync<(int, int, int, int)> (CreateGetCharacterExtentsMessage (offset, coordType), (Message m, object? s) => ReadMessage_iiii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Both coordinates are sent before coordType, matching the iiu signature its builder
        /// writes.
        /// </summary>
        public Task<int> GetOffsetAtPointAsync (int x, int y, uint coordType)
            => Connection.CallMethodAsync<int> (CreateGetOffsetAtPointMessage (x, y, coordType), (Message m, object? s) => ReadMessage_i (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Takes no arguments, so its builder writes a null signature and no body after the header.
        /// </summary>
        public Task<int> GetNSelectionsAsync ()
            => Connection.CallMethodAsync<int> (CreateGetNSelectionsMessage (), (Message m, object? s) => ReadMessage_i (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// selectionNum is sent as is with no range check here, so an out-of-range index is left to
        /// the remote side.
        /// </summary>
        public Task<(int, int)> GetSelectionAsync (int selectionNum)
            => Connection.CallMethodAsync<(int, int)> (CreateGetSelectionMessage (selectionNum), (Message m, object? s) => ReadMessage_ii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// AddSelection, RemoveSelection and SetSelection all return the reply's bool. SetSelection
        /// sends the selection index first, then start and end.
        /// </summary>
        public Task<bool> AddSelectionAsync (int startOffset, int endOffset)
            => Connection.CallMethodAsync<bool> (CreateAddSelectionMessage (startOffset, endOffset), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        public Task<bool> RemoveSelectionAsync (int selectionNum)
            => Connection.CallMethodAsync<bool> (CreateRemoveSelectionMessage (selectionNum), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        public Task<bool> SetSelectionAsync (int selectionNum, int startOffset, int endOffset)
            => Connection.CallMethodAsync<bool> (CreateSetSelectionMessage (selectionNum, startOffset, endOffset), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        public Task<(int, int, int, int)> GetRangeExtentsAsync (int startOffset, int endOffset, uint coordType)
            => Connection.CallMethodAsync<(int, int, int, int)> (CreateGetRangeExtentsMessage (startOffset, endOffset, coordType), (Message m, object? s) => ReadMessage_iiii (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// The seven arguments go out in the order of the iiiiuuu signature. Each element of the
        /// decoded array carries two ints, a string and a VariantValue.
        /// </summary>
        public Task<(int, int, string, VariantValue)[]> GetBoundedRangesAsync (int x, int y, int width, int height, uint coordType, uint xClipType, uint yClipType)
            => Connection.CallMethodAsync<(int, int, string, VariantValue)[]> (CreateGetBoundedRangesMessage (x, y, width, height, coordType, xClipType, yClipType), (Message m, object? s) => ReadMessage_ariisvz (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// includeDefaults is written as a D-Bus boolean, and the reply uses the same
        /// dictionary-plus-two-ints reader as GetAttributesAsync.
        /// </summary>
        public Task<(Dictionary<string, string>, int, int)> GetAttributeRunAsync (int offset, bool includeDefaults)
            => Connection.CallMethodAsync<(Dictionary<string, string>, int, int)> (CreateGetAttributeRunMessage (offset, includeDefaults), (Message m, object? s) => ReadMessage_aessii (m, (AccessibilityBaseObject) s !), this);

        public Task<Dictionary<string, string>> GetDefaultAttributeSetAsync ()
            => Connection.CallMethodAsync<Dictionary<string, string>> (CreateGetDefaultAttributeSetMessage (), (Message m, object? s) => ReadMessage_aess (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// ScrollSubstringToPointAsync below appends x and y after type, so its signature is iiuii
        /// rather than iiu.
        /// </summary>
        public Task<bool> ScrollSubstringToAsync (int startOffset, int endOffset, uint type)
            => Connection.CallMethodAsync<bool> (CreateScrollSubstringToMessage (startOffset, endOffset, type), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        public Task<bool> ScrollSubstringToPointAsync (int startOffset, int endOffset, uint type, int x, int y)
            => Connection.CallMethodAsync<bool> (CreateScrollSubstringToPointMessage (startOffset, endOffset, type, x, y), (Message m, object? s) => ReadMessage_b (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Uses the overload with no reply reader, so the task completes without a value once the
        /// call returns. The write goes through the standard Properties Set method, not through a
        /// member of Interface.
        /// </summary>
        public Task SetCharacterCountAsync (int value)
            => Connection.CallMethodAsync (CreateSetCharacterCountMessage (value));

        /// <summary>
        /// Both property getters send a property-get message naming Interface and the property. The
        /// shared reader unwraps the reply's variant to an int.
        /// </summary>
        public Task<int> GetCharacterCountAsync ()
            => Connection.CallMethodAsync<int> (CreateGetPropertyMessage (Interface, "CharacterCount"), (Message m, object? s) => ReadMessage_v_i (m, (AccessibilityBaseObject) s !), this);

        public Task<int> GetCaretOffsetAsync ()
            => Connection.CallMethodAsync<int> (CreateGetPropertyMessage (Interface, "CaretOffset"), (Message m, object? s) => ReadMessage_v_i (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Fetches every property of Interface in one round trip and parses the reply with
        /// ReadMessage, which passes no change list to ReadProperties.
        /// </summary>
        public Task<TextProperties> GetPropertiesAsync ()
            => Connection.CallMethodAsync<TextProperties> (CreateGetAllPropertiesMessage (Interface), (Message m, object? s) => ReadMessage (m, (AccessibilityBaseObject) s !), this);

        /// <summary>
        /// Subscribes to property change signals for Interface. Each signal is parsed by
        /// ReadMessage_PropertyChanges and handed to handler along with any exception, and
        /// emitOnCapturedContext and flags are forwarded unchanged to the base.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync (Action<Exception?, PropertyChanges<TextProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync<TextProperties> (Interface, (Message m, object? s) => ReadMessage_PropertyChanges (m, (AccessibilityBaseObject) s !), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Parses an array of name/variant entries into a new TextProperties, and names that are
        /// absent keep their defaults. When a caller supplies changedList, only the names added to
        /// it are meaningful. For example, a single entry CaretOffset with 5 yields CaretOffset 5,
        /// CharacterCount 0 and a list holding just CaretOffset. Get-all replies use the same
        /// parser with changedList null.
        /// </summary>
        private static TextProperties ReadProperties (ref Reader reader, List<string>? changedList = null)
        {
            var props = new TextProperties ();
            // Dictionary entries are read as struct-aligned array elements, which is why Struct is
            // the element type given. arrayEnd marks where the loop stops.
            ArrayEnd arrayEnd = reader.ReadArrayStart (DBusType.Struct);
            while (reader.HasNext (arrayEnd))
            {
                // Each entry starts with the property name, and the switch then consumes the
                // variant that follows. Every branch must read exactly one whole variant, or later
                // entries would be misread.
                switch (reader.ReadString ())
                {
                    case "CharacterCount":
                        // Reads the variant's signature, expected to be i, before its Int32
                        // payload. Both reads are needed to move past the variant.
                        reader.ReadSignature ("i");
                        props.CharacterCount = reader.ReadInt32 ();
                        // Records the name only when a change list was supplied, that is, for
                        // change signals.
                        changedList?.Add ("CharacterCount");
                        break;
                    case "CaretOffset":
                        reader.ReadSignature ("i");
                        props.CaretOffset = reader.ReadInt32 ();
                        changedList?.Add ("CaretOffset");
                        break;
                    default:
                        // Unknown properties are skipped by reading and discarding the whole
                        // variant, which keeps the reader aligned on the next entry.
                        reader.ReadVariantValue ();
                        break;
                }
            }
            return props;
        }
        /// <summary>
        /// Each builder takes a writer from the connection and writes a header addressed to
        /// Service.Destination at Path. It then writes the arguments in exactly the order and types
        /// of the signature string. A mismatch would send a body that does not match its declared
        /// signature.
        /// </summary>
        private MessageBuffer CreateGetStringAtOffsetMessage (int offset, uint granularity)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetStringAtOffset",
                signature: "iu",
                flags: MessageFlags.None);
            // offset as int32, then granularity as uint32, matching iu.
            writer.WriteInt32 (offset);
            writer.WriteUInt32 (granularity);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetTextMessage (int startOffset, int endOffset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetText",
                signature: "ii",
                flags: MessageFlags.None);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateSetCaretOffsetMessage (int offset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "SetCaretOffset",
                signature: "i",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetTextBeforeOffsetMessage (int offset, uint type)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetTextBeforeOffset",
                signature: "iu",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            writer.WriteUInt32 (type);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetTextAtOffsetMessage (int offset, uint type)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetTextAtOffset",
                signature: "iu",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            writer.WriteUInt32 (type);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetTextAfterOffsetMessage (int offset, uint type)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetTextAfterOffset",
                signature: "iu",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            writer.WriteUInt32 (type);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetCharacterAtOffsetMessage (int offset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetCharacterAtOffset",
                signature: "i",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetAttributeValueMessage (int offset, string attributeName)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetAttributeValue",
                signature: "is",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            writer.WriteString (attributeName);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetAttributesMessage (int offset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetAttributes",
                signature: "i",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetDefaultAttributesMessage ()
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            // A null signature means the message carries no body, so nothing is written between
            // the header and CreateMessage.
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetDefaultAttributes",
                signature: null,
                flags: MessageFlags.None);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetCharacterExtentsMessage (int offset, uint coordType)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetCharacterExtents",
                signature: "iu",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            writer.WriteUInt32 (coordType);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetOffsetAtPointMessage (int x, int y, uint coordType)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetOffsetAtPoint",
                signature: "iiu",
                flags: MessageFlags.None);
            writer.WriteInt32 (x);
            writer.WriteInt32 (y);
            writer.WriteUInt32 (coordType);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetNSelectionsMessage ()
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetNSelections",
                signature: null,
                flags: MessageFlags.None);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetSelectionMessage (int selectionNum)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetSelection",
                signature: "i",
                flags: MessageFlags.None);
            writer.WriteInt32 (selectionNum);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateAddSelectionMessage (int startOffset, int endOffset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "AddSelection",
                signature: "ii",
                flags: MessageFlags.None);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateRemoveSelectionMessage (int selectionNum)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "RemoveSelection",
                signature: "i",
                flags: MessageFlags.None);
            writer.WriteInt32 (selectionNum);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateSetSelectionMessage (int selectionNum, int startOffset, int endOffset)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "SetSelection",
                signature: "iii",
                flags: MessageFlags.None);
            // selectionNum comes first, then the range, as the iii signature requires.
            writer.WriteInt32 (selectionNum);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetRangeExtentsMessage (int startOffset, int endOffset, uint coordType)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetRangeExtents",
                signature: "iiu",
                flags: MessageFlags.None);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            writer.WriteUInt32 (coordType);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetBoundedRangesMessage (int x, int y, int width, int height, uint coordType, uint xClipType, uint yClipType)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetBoundedRanges",
                signature: "iiiiuuu",
                flags: MessageFlags.None);
            // The rectangle fields go out before the three uint selectors, in signature order.
            writer.WriteInt32 (x);
            writer.WriteInt32 (y);
            writer.WriteInt32 (width);
            writer.WriteInt32 (height);
            writer.WriteUInt32 (coordType);
            writer.WriteUInt32 (xClipType);
            writer.WriteUInt32 (yClipType);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetAttributeRunMessage (int offset, bool includeDefaults)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetAttributeRun",
                signature: "ib",
                flags: MessageFlags.None);
            writer.WriteInt32 (offset);
            // Written as a D-Bus boolean to match the b in the ib signature.
            writer.WriteBool (includeDefaults);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateGetDefaultAttributeSetMessage ()
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "GetDefaultAttributeSet",
                signature: null,
                flags: MessageFlags.None);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateScrollSubstringToMessage (int startOffset, int endOffset, uint type)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "ScrollSubstringTo",
                signature: "iiu",
                flags: MessageFlags.None);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            writer.WriteUInt32 (type);
            return writer.CreateMessage ();
        }
        private MessageBuffer CreateScrollSubstringToPointMessage (int startOffset, int endOffset, uint type, int x, int y)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: Interface,
                member: "ScrollSubstringToPoint",
                signature: "iiuii",
                flags: MessageFlags.None);
            writer.WriteInt32 (startOffset);
            writer.WriteInt32 (endOffset);
            writer.WriteUInt32 (type);
            writer.WriteInt32 (x);
            writer.WriteInt32 (y);
            return writer.CreateMessage ();
        }
        /// <summary>
        /// Builds a Properties Set call rather than a call on Interface. Its body is the target
        /// interface name, the property name and a variant.
        /// </summary>
        private MessageBuffer CreateSetCharacterCountMessage (int value)
        {
            MessageWriter writer = Connection.GetMessageWriter ();
            writer.WriteMethodCallHeader (
                destination: Service.Destination,
                path: Path!,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Set",
                signature: "ssv",
                flags: MessageFlags.None);
            // These two strings fill the ss part of the signature, naming the interface and then
            // the property.
            writer.WriteString (Interface);
            writer.WriteString ("CharacterCount");
            // A variant is written as its own signature followed by the value, so the i here must
            // agree with the WriteInt32 that follows.
            writer.WriteSignature ("i");
            writer.WriteInt32 (value);
            return writer.CreateMessage ();
        }
        /// <summary>
        /// Reads a get-all reply, whose body starts directly with the property array, so no leading
        /// field is skipped. The second parameter only fits the reader delegate's shape and is
        /// unused.
        /// </summary>
        internal static TextProperties ReadMessage (Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader ();
            return ReadProperties (ref reader);
        }
        internal static PropertyChanges<TextProperties> ReadMessage_PropertyChanges (Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader ();
            // A change signal's body begins with an interface name, which is read and discarded
            // here to reach the changed-properties array.
            reader.ReadString ();
            var changed = new List<string> ();
            var props = ReadProperties (ref reader, changed);
            // After the changed array, the reader sits on the array of invalidated names, which
            // ReadMessage_as consumes. These reads must stay in this order because they share one
            // reader passed by ref.
            return new PropertyChanges<TextProperties> (props, changed.ToArray (), ReadMessage_as (ref reader));
        }
        /// <summary>
        /// Reads an array of property names, keeping CharacterCount and CaretOffset and dropping
        /// any other name. For example, CaretOffset followed by an unknown name gives an array
        /// holding only CaretOffset. A list made only of unknown names yields a zero-length array.
        /// </summary>
        internal static string[] ReadMessage_as (ref Reader reader)
        {
            List<string>? acc = null;
            ArrayEnd arrayEnd = reader.ReadArrayStart (DBusType.String);
            while (reader.HasNext (arrayEnd))
            {
                // The list is created on the first element, so an empty array on the wire
                // allocates nothing.
                acc ??= new List<string> ();
                switch (reader.ReadString ())
                {
                    case "CharacterCount":
                        acc.Add ("CharacterCount");
                        break;
                    case "CaretOffset":
                        acc.Add ("CaretOffset");
                        break;
                }
            }
            // Falls back to the shared empty array when no element was read.
            return acc?.ToArray() ?? Array.Empty<string> ();
        }
    }
}
