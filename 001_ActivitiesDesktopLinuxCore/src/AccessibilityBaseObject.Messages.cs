/*
 * Gives proxy objects on an accessibility D-Bus connection a shared base. It holds the connection
 * wrapper and the object path, builds Properties Get and GetAll method calls aimed at that object,
 * and registers match rules so that signals reach caller-supplied handlers. Incoming bodies are
 * decoded by static readers, each reading a fixed sequence of values in wire order; the
 * message-level readers take a Message plus an AccessibilityBaseObject, and their second parameter
 * is unused. Nested structs and arrays go through ReadType helpers that share one Reader passed by
 * ref, so each call continues where the previous one stopped. WriteType helpers append outgoing
 * values to a MessageWriter in tuple order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    internal class AccessibilityBaseObject
    {
        /// <summary>
        /// Not cached: each access reads Service.Connection again, so messages built here go over
        /// whatever connection Service holds at that moment.
        /// </summary>
        protected Connection Connection => Service.Connection;
        public AccessibilityBusConnection Service { get; }
        public ObjectPath Path { get; }

        /// <summary>
        /// Protected, so instances come only through derived types; neither argument is checked
        /// here, and a null service would only fail later when Connection or Destination is read.
        /// </summary>
        protected AccessibilityBaseObject(AccessibilityBusConnection service, ObjectPath path)
        {
            Service = service;
            Path = path;
        }

        /// <summary>
        /// Builds a call to the standard Properties.Get method on this path at Service.Destination.
        /// The body is two strings written in order: first the interface that owns the property,
        /// then the property name; swapping them would ask the peer for a different property. The
        /// reply holds the value inside a variant, which fits the ReadMessage_v_ readers below.
        /// </summary>
        protected MessageBuffer CreateGetPropertyMessage(string @interface, string property)
        {
            // The writer comes from the connection, and CreateMessage turns what was written into
            // the buffer handed back to the caller.
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "Get",
                signature: "ss");

            writer.WriteString(@interface);
            writer.WriteString(property);

            return writer.CreateMessage();
        }
        
        /// <summary>
        /// Same target as the Get builder, but with the GetAll member and a body of one string
        /// naming the interface, so the peer answers with all of that interface's properties at
        /// once.
        /// </summary>
        protected MessageBuffer CreateGetAllPropertiesMessage(string @interface)
        {
            MessageWriter writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: "org.freedesktop.DBus.Properties",
                member: "GetAll",
                signature: "s");

            writer.WriteString(@interface);
            
            return writer.CreateMessage();
        }
        
        /// <summary>
        /// Subscribes to the standard PropertiesChanged signal from this path. Arg0 limits matches
        /// to signals whose first argument equals the given interface name, so changes to other
        /// interfaces on the same path are not delivered; Sender ties the rule to
        /// Service.Destination.
        /// </summary>
        protected ValueTask<IDisposable> WatchPropertiesChangedAsync<TProperties>(
            string @interface,
            MessageValueReader<PropertyChanges<TProperties>> reader,
            Action<Exception, PropertyChanges<TProperties>> handler,
            bool emitOnCapturedContext,
            ObserverFlags flags)
        {
            MatchRule rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = Service.Destination,
                Path = Path,
                Interface = "org.freedesktop.DBus.Properties",
                Member = "PropertiesChanged",
                Arg0 = @interface
            };
            // The handler travels as the handler-state argument and this object as the reader
            // state; the lambda casts the state back to the handler type and forwards the
            // exception and the decoded changes. The cast works only because the same handler
            // object is passed in this call, so the two must stay matched.
            return Connection.AddMatchAsync(rule, reader, (ex, changes, rs, hs) => ((Action<Exception, PropertyChanges<TProperties>>)hs!)(ex, changes), this, handler, emitOnCapturedContext, flags);
        }
        
        /// <summary>
        /// Unlike the property watcher, every part of the rule comes from the caller, and a null
        /// sender leaves the sender out of the rule. The supplied reader produces the TArg value
        /// that is handed to the handler together with any exception.
        /// </summary>
        public ValueTask<IDisposable> WatchSignalAsync<TArg>(
            string? sender,
            string @interface,
            ObjectPath path,
            string signal,
            MessageValueReader<TArg> reader,
            Action<Exception, TArg> handler,
            bool emitOnCapturedContext,
            ObserverFlags flags)
        {
            MatchRule rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = sender,
                Path = path,
                Member = signal,
                Interface = @interface,
            };
            return Connection.AddMatchAsync(rule, reader, (ex, arg, rs, hs) => ((Action<Exception, TArg>)hs!)(ex, arg), this, handler, emitOnCapturedContext, flags);
        }
        
        /// <summary>
        /// Overload for signals whose arguments are not needed: the reader given to AddMatchAsync
        /// ignores the message and returns null, and the wrapping lambda drops that value and calls
        /// the handler with only the exception.
        /// </summary>
        public ValueTask<IDisposable> WatchSignalAsync(
            string? sender,
            string @interface,
            ObjectPath path,
            string signal,
            Action<Exception> handler,
            bool emitOnCapturedContext,
            ObserverFlags flags)
        {
            MatchRule rule = new MatchRule
            {
                Type = MessageType.Signal,
                Sender = sender,
                Path = path,
                Member = signal,
                Interface = @interface,
            };
            // Typed as object? so the static discard reader has a concrete result type; hs is cast
            // back to Action<Exception>, the type of the handler passed alongside it.
            return Connection.AddMatchAsync<object?>(rule, static (Message _, object? _) => null, (ex, v, rs, hs) => ((Action<Exception>)hs!)(ex), this, handler, emitOnCapturedContext, flags);
        }
        
        /// <summary>
        /// Reads a body made of one string followed by one object path, delegating to the shared
        /// pair reader.
        /// </summary>
        protected static
        (string, ObjectPath) ReadMessage_rsoz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_rsoz(ref reader);
        }

        /// <summary>
        /// Reads a body that is an array of string and object-path structs; an empty array on the
        /// wire yields an empty C# array, not null.
        /// </summary>
        protected static
        (string, ObjectPath)[] ReadMessage_arsoz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arsoz(ref reader);
        }

        /// <summary>
        /// Reads one 32-bit signed integer from the start of the body; anything after it is left
        /// unread.
        /// </summary>
        protected static
        int ReadMessage_i(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadInt32();
        }

        /// <summary>
        /// Array of structs, each an unsigned integer followed by an inner array of string and
        /// object-path pairs; ReadType_aruarsozz reuses the pair reader for the inner arrays.
        /// </summary>
        protected static
        (uint, (string, ObjectPath)[])[] ReadMessage_aruarsozz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_aruarsozz(ref reader);
        }

        /// <summary>
        /// Reads one unsigned 32-bit integer from the start of the body.
        /// </summary>
        protected static
        uint ReadMessage_u(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadUInt32();
        }

        /// <summary>
        /// Reads one string directly, with no variant signature before it; compare ReadMessage_v_s,
        /// which expects the value wrapped in a variant.
        /// </summary>
        protected static
        string ReadMessage_s(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadString();
        }

        /// <summary>
        /// Reads one array of unsigned 32-bit integers.
        /// </summary>
        protected static
        uint[] ReadMessage_au(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadArrayOfUInt32();
        }

        /// <summary>
        /// Reads a string-to-string dictionary through ReadType_aess; see there for how repeated
        /// keys end up.
        /// </summary>
        protected static
        Dictionary<string, string> ReadMessage_aess(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_aess(ref reader);
        }

        /// <summary>
        /// Reads one array of strings.
        /// </summary>
        protected static
        string[] ReadMessage_as(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadArrayOfString();
        }

        /// <summary>
        /// For bodies whose only value is a variant holding a string, as in a Properties.Get reply:
        /// the variant's signature is consumed first, with "s" given as the expected type, and then
        /// the string itself is read.
        /// </summary>
        protected static
        string ReadMessage_v_s(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("s"u8);
            return reader.ReadString();
        }

        /// <summary>
        /// Variant form of the string and object-path pair: the variant signature, given as a
        /// struct of string and object path, is consumed before ReadType_rsoz reads the two fields.
        /// </summary>
        protected static
        (string, ObjectPath) ReadMessage_v_rsoz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("(so)"u8);
            return ReadType_rsoz(ref reader);
        }

        /// <summary>
        /// Variant holding a 32-bit integer: signature "i" is consumed, then the value.
        /// </summary>
        protected static
        int ReadMessage_v_i(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("i"u8);
            return reader.ReadInt32();
        }

        /// <summary>
        /// Array of structs holding three strings each, decoded by ReadType_arsssz in wire order.
        /// </summary>
        protected static
        (string, string, string)[] ReadMessage_arsssz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arsssz(ref reader);
        }

        /// <summary>
        /// Reads one boolean.
        /// </summary>
        protected static
        bool ReadMessage_b(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadBool();
        }

        /// <summary>
        /// Array of large structs, each decoded by ReadType_rrsozrsozrsoziiassusauz; see that
        /// method for the field order.
        /// </summary>
        protected static
        ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))[] ReadMessage_arrsozrsozrsoziiassusauz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arrsozrsozrsoziiassusauz(ref reader);
        }

        /// <summary>
        /// Single instance of the same large struct, read from the start of the body without an
        /// enclosing array.
        /// </summary>
        protected static
        ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[])) ReadMessage_rrsozrsozrsoziiassusauz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_rrsozrsozrsoziiassusauz(ref reader);
        }

        /// <summary>
        /// Four integers through ReadType_riiiiz; ReadMessage_iiii reads the same four values
        /// inline, so the two differ only in delegation.
        /// </summary>
        protected static
        (int, int, int, int) ReadMessage_riiiiz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_riiiiz(ref reader);
        }

        /// <summary>
        /// Two integers read inline; C# evaluates tuple elements left to right, so Item1 is the
        /// first integer in the body and Item2 the second.
        /// </summary>
        protected static
        (int, int) ReadMessage_ii(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Reads one 16-bit signed integer.
        /// </summary>
        protected static
        short ReadMessage_n(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadInt16();
        }

        /// <summary>
        /// Reads one double.
        /// </summary>
        protected static
        double ReadMessage_d(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadDouble();
        }

        /// <summary>
        /// Array of seven-field structs: string, object path, two unsigned integers, an inner array
        /// of (int, int, string, int) structs, another unsigned integer and three booleans.
        /// </summary>
        protected static
        (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))[] ReadMessage_arsouuariisizurbbbzz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arsouuariisizurbbbzz(ref reader);
        }

        /// <summary>
        /// Single seven-field struct with the same layout as the elements read by
        /// ReadMessage_arsouuariisizurbbbzz.
        /// </summary>
        protected static
        (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool)) ReadMessage_rsouuariisizurbbbzz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_rsouuariisizurbbbzz(ref reader);
        }

        /// <summary>
        /// Array of structs that pair two string and object-path values with integers and a final
        /// boolean; element decoding is in ReadType_rrsozirsozibz.
        /// </summary>
        protected static
        ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] ReadMessage_arrsozirsozibz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arrsozirsozibz(ref reader);
        }

        /// <summary>
        /// Variant holding a 16-bit integer: signature "n" is consumed, then the value.
        /// </summary>
        protected static
        short ReadMessage_v_n(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("n"u8);
            return reader.ReadInt16();
        }

        /// <summary>
        /// Array of string pairs; unlike ReadMessage_aess, the result keeps wire order and repeated
        /// first strings, because it is an array of pairs rather than a dictionary.
        /// </summary>
        protected static
        (string, string)[] ReadMessage_arssz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_arssz(ref reader);
        }

        /// <summary>
        /// Two strings read inline; the first string in the body becomes Item1.
        /// </summary>
        protected static
        (string, string) ReadMessage_ss(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadString(),
                reader.ReadString()
            );
        }

        /// <summary>
        /// Reads one array of 32-bit integers.
        /// </summary>
        protected static
        int[] ReadMessage_ai(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return reader.ReadArrayOfInt32();
        }

        /// <summary>
        /// Six values inline: a boolean, four integers and a second boolean, assigned to tuple
        /// items in that order.
        /// </summary>
        protected static
        (bool, int, int, int, int, bool) ReadMessage_biiiib(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadBool(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadBool()
            );
        }

        /// <summary>
        /// Same as ReadMessage_biiiib but stops after the fourth integer.
        /// </summary>
        protected static
        (bool, int, int, int, int) ReadMessage_biiii(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadBool(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Variant holding a struct of two integers: signature "(ii)" is consumed, then
        /// ReadType_riiz reads both.
        /// </summary>
        protected static
        (int, int) ReadMessage_v_riiz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("(ii)"u8);
            return ReadType_riiz(ref reader);
        }

        /// <summary>
        /// A string followed by two integers, read inline in that order.
        /// </summary>
        protected static
        (string, int, int) ReadMessage_sii(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadString(),
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// The dictionary is read first because the integers follow it in the body; the shared
        /// reader has moved past the dictionary by the time the integers are read.
        /// </summary>
        protected static
        (Dictionary<string, string>, int, int) ReadMessage_aessii(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                ReadType_aess(ref reader),
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Four integers inline, the same values and order as ReadMessage_riiiiz.
        /// </summary>
        protected static
        (int, int, int, int) ReadMessage_iiii(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return (
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Array of structs ending in a variant of unfixed type; each variant comes back as a
        /// VariantValue for the caller to inspect.
        /// </summary>
        protected static
        (int, int, string, VariantValue)[] ReadMessage_ariisvz(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            return ReadType_ariisvz(ref reader);
        }

        /// <summary>
        /// Variant holding a double: signature "d" is consumed, then the value.
        /// </summary>
        protected static
        double ReadMessage_v_d(
            Message message, AccessibilityBaseObject _)
        {
            Reader reader = message.GetBodyReader();

            reader.ReadSignature("d"u8);
            return reader.ReadDouble();
        }

        /// <summary>
        /// Shared reader for every string and object-path pair, alone or nested; it reads only the
        /// two fields and leaves the reader just past the object path for the caller's next read.
        /// </summary>
        protected static
        (string, ObjectPath) ReadType_rsoz(
            ref Reader reader)
        {
            return (
                reader.ReadString(),
                reader.ReadObjectPath()
            );
        }

        /// <summary>
        /// Two integers; ReadMessage_v_riiz calls it after consuming the variant signature.
        /// </summary>
        protected static
        (int, int) ReadType_riiz(
            ref Reader reader)
        {
            return (
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Collects into a list and then copies to an array, since the element count is known only
        /// once HasNext reports the array end. For example, two pairs on the wire give a list of
        /// two and then a two-element array; zero pairs give an empty array.
        /// </summary>
        protected static
        (string, ObjectPath)[] ReadType_arsoz(
            ref Reader reader)
        {
            List<(string, ObjectPath)> retValue = new List<(string, ObjectPath)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rsoz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Outer array of structs whose elements each contain an inner array, so two arrays nest,
        /// each tracked by its own ArrayEnd marker.
        /// </summary>
        protected static
        (uint, (string, ObjectPath)[])[] ReadType_aruarsozz(
            ref Reader reader)
        {
            List<(uint, (string, ObjectPath)[])> retValue = new List<(uint, (string, ObjectPath)[])>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_ruarsozz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// The unsigned integer is read before the inner array because tuple elements are evaluated
        /// left to right, matching the wire order.
        /// </summary>
        protected static
        (uint, (string, ObjectPath)[]) ReadType_ruarsozz(
            ref Reader reader)
        {
            return (
                reader.ReadUInt32(),
                ReadType_arsoz(ref reader)
            );
        }

        /// <summary>
        /// Uses the indexer, so a repeated key does not throw: the later value replaces the earlier
        /// one. For example, entries "a"="1" then "a"="2" give one entry, "a"="2". An empty
        /// dictionary on the wire gives an empty Dictionary.
        /// </summary>
        protected static
        Dictionary<string, string> ReadType_aess(
            ref Reader reader)
        {
            Dictionary<string, string> retValue = new Dictionary<string, string>();
            ArrayEnd dictEnd = reader.ReadDictionaryStart();
            while (reader.HasNext(dictEnd))
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                retValue[key] = value;
            }

            return retValue;
        }

        /// <summary>
        /// Array of three-string structs, each read by ReadType_rsssz.
        /// </summary>
        protected static
        (string, string, string)[] ReadType_arsssz(
            ref Reader reader)
        {
            List<(string, string, string)> retValue = new List<(string, string, string)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rsssz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Three strings in wire order.
        /// </summary>
        protected static
        (string, string, string) ReadType_rsssz(
            ref Reader reader)
        {
            return (
                reader.ReadString(),
                reader.ReadString(),
                reader.ReadString()
            );
        }

        /// <summary>
        /// Array form of the large struct; each element is read by the next method.
        /// </summary>
        protected static
        ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))[] ReadType_arrsozrsozrsoziiassusauz(
            ref Reader reader)
        {
            List<((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))> retValue = new List<((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[]))>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rrsozrsozrsoziiassusauz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Reads in order: three string and object-path pairs, two integers, an array of strings, a
        /// string, then an unsigned integer, a string and an array of unsigned integers. The reader
        /// takes those last three as consecutive fields of the outer struct, gathered into an inner
        /// tuple, with no separate struct read.
        /// </summary>
        protected static
        ((string, ObjectPath), (string, ObjectPath), (string, ObjectPath), int, int, string[], string, (uint, string, uint[])) ReadType_rrsozrsozrsoziiassusauz(
            ref Reader reader)
        {
            return (
                ReadType_rsoz(ref reader),
                ReadType_rsoz(ref reader),
                ReadType_rsoz(ref reader),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadArrayOfString(),
                reader.ReadString(),
                (
                    reader.ReadUInt32(),
                    reader.ReadString(),
                    reader.ReadArrayOfUInt32()
                )
            );
        }

        /// <summary>
        /// Four integers, used by ReadMessage_riiiiz.
        /// </summary>
        protected static
        (int, int, int, int) ReadType_riiiiz(
            ref Reader reader)
        {
            return (
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Array of seven-field structs, each read by ReadType_rsouuariisizurbbbzz.
        /// </summary>
        protected static
        (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))[] ReadType_arsouuariisizurbbbzz(
            ref Reader reader)
        {
            List<(string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))> retValue = new List<(string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool))>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rsouuariisizurbbbzz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Field order: string, object path, two unsigned integers, a nested array through
        /// ReadType_ariisiz, one more unsigned integer, and three booleans through ReadType_rbbbz.
        /// </summary>
        protected static
        (string, ObjectPath, uint, uint, (int, int, string, int)[], uint, (bool, bool, bool)) ReadType_rsouuariisizurbbbzz(
            ref Reader reader)
        {
            return (
                reader.ReadString(),
                reader.ReadObjectPath(),
                reader.ReadUInt32(),
                reader.ReadUInt32(),
                ReadType_ariisiz(ref reader),
                reader.ReadUInt32(),
                ReadType_rbbbz(ref reader)
            );
        }

        /// <summary>
        /// Array of (int, int, string, int) structs; WriteType_ariisiz writes the same layout.
        /// </summary>
        protected static
        (int, int, string, int)[] ReadType_ariisiz(
            ref Reader reader)
        {
            List<(int, int, string, int)> retValue = new List<(int, int, string, int)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_riisiz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Two integers, a string and an integer, in the same order WriteType_riisiz writes them.
        /// </summary>
        protected static
        (int, int, string, int) ReadType_riisiz(
            ref Reader reader)
        {
            return (
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadString(),
                reader.ReadInt32()
            );
        }

        /// <summary>
        /// Three booleans; WriteType_rbbbz is the matching writer.
        /// </summary>
        protected static
        (bool, bool, bool) ReadType_rbbbz(
            ref Reader reader)
        {
            return (
                reader.ReadBool(),
                reader.ReadBool(),
                reader.ReadBool()
            );
        }

        /// <summary>
        /// Its elements mirror what WriteType_arrsozirsozibz writes, so a value written there and
        /// read here comes back with the same fields in the same positions.
        /// </summary>
        protected static
        ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] ReadType_arrsozirsozibz(
            ref Reader reader)
        {
            List<((string, ObjectPath), int, (string, ObjectPath), int, bool)> retValue = new List<((string, ObjectPath), int, (string, ObjectPath), int, bool)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rrsozirsozibz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Reads a pair, an integer, a second pair, an integer and a boolean, in that order.
        /// </summary>
        protected static
        ((string, ObjectPath), int, (string, ObjectPath), int, bool) ReadType_rrsozirsozibz(
            ref Reader reader)
        {
            return (
                ReadType_rsoz(ref reader),
                reader.ReadInt32(),
                ReadType_rsoz(ref reader),
                reader.ReadInt32(),
                reader.ReadBool()
            );
        }

        /// <summary>
        /// Array of string pairs, each read through ReadType_rssz.
        /// </summary>
        protected static
        (string, string)[] ReadType_arssz(
            ref Reader reader)
        {
            List<(string, string)> retValue = new List<(string, string)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_rssz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// Two strings in wire order.
        /// </summary>
        protected static
        (string, string) ReadType_rssz(
            ref Reader reader)
        {
            return (
                reader.ReadString(),
                reader.ReadString()
            );
        }

        /// <summary>
        /// Array whose elements end in a variant; see ReadType_riisvz.
        /// </summary>
        protected static
        (int, int, string, VariantValue)[] ReadType_ariisvz(
            ref Reader reader)
        {
            List<(int, int, string, VariantValue)> retValue = new List<(int, int, string, VariantValue)>();
            ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(arrayEnd))
            {
                retValue.Add(ReadType_riisvz(ref reader));
            }

            return retValue.ToArray();
        }

        /// <summary>
        /// The variant is read last as a VariantValue, so its contained type may differ from one
        /// element to the next.
        /// </summary>
        protected static
        (int, int, string, VariantValue) ReadType_riisvz(
            ref Reader reader)
        {
            return (
                reader.ReadInt32(),
                reader.ReadInt32(),
                reader.ReadString(),
                reader.ReadVariantValue()
            );
        }

        /// <summary>
        /// Starts a struct, then writes the string and the object path; the ObjectPath is cast to
        /// string for WriteObjectPath. No end call follows, and the fields come directly after the
        /// start.
        /// </summary>
        protected static
        void WriteType_rsoz(
            ref MessageWriter writer, (string, ObjectPath) value)
        {
            writer.WriteStructureStart();
            writer.WriteString(value.Item1);
            writer.WriteObjectPath((string)value.Item2);
        }

        /// <summary>
        /// Writes a struct of an int array, an int, a string dictionary, an int, an int array, an
        /// int and a string array, then the two members of the final tuple. Those two are written
        /// straight into the outer struct with no structure start of their own, so they follow as a
        /// plain int and boolean.
        /// </summary>
        protected static
        void WriteType_raiiaessiaiiasibz(
            ref MessageWriter writer, (int[], int, Dictionary<string, string>, int, int[], int, string[], (int, bool)) value)
        {
            writer.WriteStructureStart();
            writer.WriteArray(value.Item1);
            writer.WriteInt32(value.Item2);
            WriteType_aess(ref writer, value.Item3);
            writer.WriteInt32(value.Item4);
            writer.WriteArray(value.Item5);
            writer.WriteInt32(value.Item6);
            writer.WriteArray(value.Item7);
            writer.WriteInt32(value.Item8.Item1);
            writer.WriteBool(value.Item8.Item2);
        }

        /// <summary>
        /// Each entry gets an entry start, then its key and value. The marker from
        /// WriteDictionaryStart is handed to WriteDictionaryEnd to close the dictionary. Empty
        /// input writes an empty dictionary, and entry order follows the Dictionary's enumeration.
        /// </summary>
        protected static
        void WriteType_aess(
            ref MessageWriter writer, Dictionary<string, string> value)
        {
            ArrayStart aessDictStart = writer.WriteDictionaryStart();
            foreach (KeyValuePair<string, string> kvp in value)
            {
                writer.WriteDictionaryEntryStart();
                writer.WriteString(kvp.Key);
                writer.WriteString(kvp.Value);
            }
            writer.WriteDictionaryEnd(aessDictStart);
        }

        /// <summary>
        /// Each element is written by WriteType_riisiz between the paired array start and end
        /// calls; an empty input writes an empty array.
        /// </summary>
        protected static
        void WriteType_ariisiz(
            ref MessageWriter writer, (int, int, string, int)[] value)
        {
            ArrayStart ariisizArrayStart = writer.WriteArrayStart(DBusType.Struct);
            foreach ((int, int, string, int) item in value)
            {
                WriteType_riisiz(ref writer, item);
            }
            writer.WriteArrayEnd(ariisizArrayStart);
        }

        /// <summary>
        /// Struct start, then the four fields in tuple order.
        /// </summary>
        protected static
        void WriteType_riisiz(
            ref MessageWriter writer, (int, int, string, int) value)
        {
            writer.WriteStructureStart();
            writer.WriteInt32(value.Item1);
            writer.WriteInt32(value.Item2);
            writer.WriteString(value.Item3);
            writer.WriteInt32(value.Item4);
        }

        /// <summary>
        /// Struct of three booleans in tuple order.
        /// </summary>
        protected static
        void WriteType_rbbbz(
            ref MessageWriter writer, (bool, bool, bool) value)
        {
            writer.WriteStructureStart();
            writer.WriteBool(value.Item1);
            writer.WriteBool(value.Item2);
            writer.WriteBool(value.Item3);
        }

        /// <summary>
        /// Struct of seven fields written in tuple order: an unsigned integer, a signed integer,
        /// two unsigned integers, a signed integer, a string and a boolean.
        /// </summary>
        protected static
        void WriteType_ruiuuisbz(
            ref MessageWriter writer, (uint, int, uint, uint, int, string, bool) value)
        {
            writer.WriteStructureStart();
            writer.WriteUInt32(value.Item1);
            writer.WriteInt32(value.Item2);
            writer.WriteUInt32(value.Item3);
            writer.WriteUInt32(value.Item4);
            writer.WriteInt32(value.Item5);
            writer.WriteString(value.Item6);
            writer.WriteBool(value.Item7);
        }

        /// <summary>
        /// Array of pair, int, pair, int and bool structs, each element written through
        /// WriteType_rrsozirsozibz.
        /// </summary>
        protected static
        void WriteType_arrsozirsozibz(
            ref MessageWriter writer, ((string, ObjectPath), int, (string, ObjectPath), int, bool)[] value)
        {
            ArrayStart arrsozirsozibzArrayStart = writer.WriteArrayStart(DBusType.Struct);
            foreach (((string, ObjectPath), int, (string, ObjectPath), int, bool) item in value)
            {
                WriteType_rrsozirsozibz(ref writer, item);
            }
            writer.WriteArrayEnd(arrsozirsozibzArrayStart);
        }

        /// <summary>
        /// Each nested pair goes through WriteType_rsoz, so it gets its own structure start inside
        /// the outer one.
        /// </summary>
        protected static
        void WriteType_rrsozirsozibz(
            ref MessageWriter writer, ((string, ObjectPath), int, (string, ObjectPath), int, bool) value)
        {
            writer.WriteStructureStart();
            WriteType_rsoz(ref writer, value.Item1);
            writer.WriteInt32(value.Item2);
            WriteType_rsoz(ref writer, value.Item3);
            writer.WriteInt32(value.Item4);
            writer.WriteBool(value.Item5);
        }

        /// <summary>
        /// Struct of two integers; ReadType_riiz reads the same layout.
        /// </summary>
        protected static
        void WriteType_riiz(
            ref MessageWriter writer, (int, int) value)
        {
            writer.WriteStructureStart();
            writer.WriteInt32(value.Item1);
            writer.WriteInt32(value.Item2);
        }
    }
}
