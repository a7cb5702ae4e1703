/*
 * Each method builds one D-Bus method call on the element's path through CreateWriter, writes its
 * arguments in the order the signature string names them, and sends the call on the base object's
 * connection. Calls with a boolean reply pass the proxy itself as the state object, and the reply
 * reader casts it back to reach the base class's ReadMessage_b without capturing anything.
 * CopyText reads no reply body and only waits for the call to complete.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    /// <summary>
    /// DBus interface proxy for: org.a11y.atspi.EditableText. Each method sends one call and reads
    /// its reply; positions are character offsets into the element's text, and the boolean replies
    /// tell whether the edit was made.
    /// </summary>
    internal class EditableText : AccessibilityBaseObject, IEditableText
    {
        public const string Interface = "org.a11y.atspi.EditableText";

        public EditableText(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }

        public Task<bool> SetTextContentsAsync(string newContents)
        {
            var writer = CreateWriter("SetTextContents", "s");
            writer.WriteString(newContents);
            return Connection.CallMethodAsync(writer.CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<bool> InsertTextAsync(int position, string text, int length)
        {
            // The signature "isi" must match the writes below: position as int32, then the text,
            // then length as int32. A mismatch produces a message whose body does not fit its
            // header.
            var writer = CreateWriter("InsertText", "isi");
            writer.WriteInt32(position);
            writer.WriteString(text);
            writer.WriteInt32(length);
            return Connection.CallMethodAsync(writer.CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        public Task CopyTextAsync(int startPos, int endPos)
        {
            var writer = CreateWriter("CopyText", "ii");
            writer.WriteInt32(startPos);
            writer.WriteInt32(endPos);
            return Connection.CallMethodAsync(writer.CreateMessage());
        }

        public Task<bool> CutTextAsync(int startPos, int endPos)
        {
            var writer = CreateWriter("CutText", "ii");
            writer.WriteInt32(startPos);
            writer.WriteInt32(endPos);
            return Connection.CallMethodAsync(writer.CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<bool> DeleteTextAsync(int startPos, int endPos)
        {
            var writer = CreateWriter("DeleteText", "ii");
            writer.WriteInt32(startPos);
            writer.WriteInt32(endPos);
            return Connection.CallMethodAsync(writer.CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        public Task<bool> PasteTextAsync(int position)
        {
            var writer = CreateWriter("PasteText", "i");
            writer.WriteInt32(position);
            return Connection.CallMethodAsync(writer.CreateMessage(), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        }

        /// <summary>
        /// Writes the method-call header with the service's destination, this element's path and
        /// this interface. The caller must then write exactly the body its signature names before
        /// CreateMessage.
        /// </summary>
        private MessageWriter CreateWriter(string member, string signature)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: member,
                signature: signature);
            return writer;
        }
    }
}
