/*
 * Exposes the accessibility Collection interface of one remote object as async D-Bus method calls.
 * Each public method builds its request through a matching Create...Message helper, sends it on
 * the shared connection and decodes the reply. The three match queries return an array of (string,
 * ObjectPath) pairs, and GetActiveDescendantAsync returns a single pair. The match builders
 * serialise the same eight-part rule tuple and differ only in the arguments around it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class Collection : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Collection";
        public Collection(AccessibilityBusConnection service, ObjectPath path) : base(service, path) {}
        public Task<(string, ObjectPath)[]> GetMatchesAsync((int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, int count, bool traverse)
        {
            // This object is handed over as reader state so the reply delegate can cast it back to
            // AccessibilityBaseObject.
            return Connection.CallMethodAsync(CreateGetMatchesMessage(rule, sortby, count, traverse), (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);
        }
        public Task<(string, ObjectPath)[]> GetMatchesToAsync(ObjectPath currentObject, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, bool limitScope, int count, bool traverse)
        {
            return Connection.CallMethodAsync(CreateGetMatchesToMessage(currentObject, rule, sortby, tree, limitScope, count, traverse), (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);
        }
        public Task<(string, ObjectPath)[]> GetMatchesFromAsync(ObjectPath currentObject, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, int count, bool traverse)
        {
            return Connection.CallMethodAsync(CreateGetMatchesFromMessage(currentObject, rule, sortby, tree, count, traverse), (m, s) => ReadMessage_arsoz(m, (AccessibilityBaseObject)s), this);
        }
        public Task<(string, ObjectPath)> GetActiveDescendantAsync()
        {
            return Connection.CallMethodAsync(CreateGetActiveDescendantMessage(), (m, s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s), this);
        }
        MessageBuffer CreateGetMatchesMessage((int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, int count, bool traverse)
        {
            var writer = Connection.GetMessageWriter();
            // In D-Bus notation the body is a struct of an int array, an int, a string-to-string
            // dictionary, an int, an int array, an int, a string array, an int and a bool,
            // followed by a uint, an int and a bool.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetMatches",
                signature: "(aiia{ss}iaiiasib)uib");
            // Body values must be written in exactly the order the signature lists them, because
            // writing the rule after sortby or count would make the service read the wrong types.
            WriteType_raiiaessiaiiasibz(ref writer, rule);
            writer.WriteUInt32(sortby);
            writer.WriteInt32(count);
            writer.WriteBool(traverse);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetMatchesToMessage(ObjectPath currentObject, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, bool limitScope, int count, bool traverse)
        {
            var writer = Connection.GetMessageWriter();
            // Compared with GetMatches, a leading o is added for the current object, and after the
            // rule come sortby and tree as two uints, limitScope as a bool, then count and
            // traverse.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetMatchesTo",
                signature: "o(aiia{ss}iaiiasib)uubib");
            // The current object is the first body value, matching the o that opens the signature.
            writer.WriteObjectPath((string)currentObject);
            WriteType_raiiaessiaiiasibz(ref writer, rule);
            writer.WriteUInt32(sortby);
            writer.WriteUInt32(tree);
            writer.WriteBool(limitScope);
            writer.WriteInt32(count);
            writer.WriteBool(traverse);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetMatchesFromMessage(ObjectPath currentObject, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) rule, uint sortby, uint tree, int count, bool traverse)
        {
            var writer = Connection.GetMessageWriter();
            // This is the GetMatchesTo layout without limitScope, so uuib follows the rule struct.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetMatchesFrom",
                signature: "o(aiia{ss}iaiiasib)uuib");
            writer.WriteObjectPath((string)currentObject);
            WriteType_raiiaessiaiiasibz(ref writer, rule);
            writer.WriteUInt32(sortby);
            writer.WriteUInt32(tree);
            writer.WriteInt32(count);
            writer.WriteBool(traverse);
            return writer.CreateMessage();
        }
        MessageBuffer CreateGetActiveDescendantMessage()
        {
            var writer = Connection.GetMessageWriter();
            // GetActiveDescendant takes no arguments, so the signature is left at default.
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "GetActiveDescendant",
                signature: default);
            return writer.CreateMessage();
        }
    }
}
