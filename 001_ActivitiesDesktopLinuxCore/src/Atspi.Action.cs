/*
 * Wraps the AT-SPI Action interface of one accessible object on the accessibility bus as async
 * D-Bus calls. Each method builds a call message with the connection's message writer, addressed
 * to the service destination, this object's path and the interface named below. It then hands the
 * message and a reply reader to Connection.CallMethodAsync, passing the object itself as state.
 * The property members go through the standard org.freedesktop.DBus.Properties interface. Replies
 * from GetAll and PropertiesChanged signals are parsed by the static readers at the end of the
 * class into an ActionProperties value.
 */
namespace Activities.Desktop.Linux.Core;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Tmds.DBus.Protocol;

class Action : AccessibilityBaseObject, IAction
{
    /// <summary>
    /// Sent as the interface in every method-call header below, and as the first string argument
    /// when a property is set or read through the Properties interface.
    /// </summary>
    public const string Interface = "org.a11y.atspi.Action";
    public Action(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
    {}
    /// <summary>
    /// The object is passed as state so that the reply lambda can cast it back to
    /// AccessibilityBaseObject for ReadMessage_s, which turns the reply into the returned string.
    /// </summary>
    public Task<string> GetDescriptionAsync(int index)
    {
        return Connection.CallMethodAsync(CreateGetDescriptionMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetDescriptionMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            // The header signature "i" declares a body of exactly one 32-bit integer, so it has to
            // stay in step with the single WriteInt32 that follows.
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetDescription", "i");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }
    }
    public Task<string> GetNameAsync(int index)
    {
        return Connection.CallMethodAsync(CreateGetNameMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetNameMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetName", "i");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }
    }
    public Task<string> GetLocalizedNameAsync(int index)
    {
        return Connection.CallMethodAsync(CreateGetLocalizedNameMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetLocalizedNameMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetLocalizedName", "i");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }
    }
    public Task<string> GetKeyBindingAsync(int index)
    {
        return Connection.CallMethodAsync(CreateGetKeyBindingMessage(index), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetKeyBindingMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetKeyBinding", "i");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// Takes no arguments, so the header carries no signature and nothing is written after it. The
    /// reply is an array of three-string tuples read by ReadMessage_arsssz.
    /// </summary>
    public Task<(string, string, string)[]> GetActionsAsync()
    {
        return Connection.CallMethodAsync(CreateGetActionsMessage(), (Message m, object? s) => ReadMessage_arsssz(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetActionsMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetActions");
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// The task's result is the boolean from the reply, read by ReadMessage_b.
    /// </summary>
    public Task<bool> DoActionAsync(int index)
    {
        return Connection.CallMethodAsync(CreateDoActionMessage(index), (Message m, object? s) => ReadMessage_b(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateDoActionMessage(int index)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "DoAction", "i");
            writer.WriteInt32(index);
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// Properties.Set has signature "ssv", so the body must be written in this order: interface
    /// name, property name, then a variant. The variant is its own signature "i" followed by the
    /// value. For example, value 3 is sent as the variant (i) 3 for the NActions property.
    /// </summary>
    public Task SetNActionsAsync(int value)
    {
        // No reply reader is passed, so the task carries no value.
        return Connection.CallMethodAsync(CreateSetNActionsMessage());
        MessageBuffer CreateSetNActionsMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                Service.Destination,
                Path,
                "org.freedesktop.DBus.Properties",
                "Set",
                "ssv");
            writer.WriteString(Interface);
            writer.WriteString("NActions");
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }
    }
    public Task<int> GetNActionsAsync()
        => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "NActions"), (m, o) => ReadMessage_v_i(m, (AccessibilityBaseObject)o!), this);
    /// <summary>
    /// Sends a GetAll request for this interface and reads the reply with ReadMessage, which passes
    /// no change list.
    /// </summary>
    public Task<ActionProperties> GetPropertiesAsync()
        => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (m, s) => ReadMessage(m, (AccessibilityBaseObject)s!), this);
    public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ActionProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => WatchPropertiesChangedAsync(Interface, (m, s) => ReadMessage_Changes(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);
    /// <summary>
    /// Walks an a{sv} dictionary: each entry holds a property name and then a variant. A known name
    /// has its signature checked and its value stored in props. Any property missing from the
    /// dictionary keeps its default in props. When changedList is given, each name that is read is
    /// added to it.
    /// </summary>
    static ActionProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
    {
        var props = new ActionProperties();
        // Dictionary entries are aligned like structs, which is why the array start is read with
        // DBusType.Struct.
        ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayEnd))
        {
            var property = reader.ReadString();
            switch (property)
            {
                case "NActions":
                    reader.ReadSignature("i");
                    props.NActions = reader.ReadInt32();
                    changedList?.Add("NActions");
                    break;
                // Unknown properties still have their variant read, so that the reader sits on the
                // next entry's name. Otherwise the entries that follow would be misread.
                default:
                    reader.ReadVariantValue();
                    break;
            }
        }

        return props;
    }
    internal static ActionProperties ReadMessage(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadProperties(ref reader);
    }
    /// <summary>
    /// A PropertiesChanged body is (s a{sv} as). The interface name is read first to move the
    /// reader past it. For example, changed {NActions: 3} with no invalidated names yields NActions
    /// = 3, changed names ["NActions"] and an empty invalidated array.
    /// </summary>
    internal static PropertyChanges<ActionProperties> ReadMessage_Changes(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        var iface = reader.ReadString();
        var changedList = new List<string>();
        var changed = ReadProperties(ref reader, changedList);
        return new PropertyChanges<ActionProperties>(changed, changedList.ToArray(), ReadInvalidatedProperties(ref reader));
    }
    /// <summary>
    /// The list is created only once the array holds at least one entry. Names other than NActions
    /// are dropped, and repeats are kept. An empty array returns Array.Empty.
    /// </summary>
    internal static string[] ReadInvalidatedProperties(ref Reader reader)
    {
        List<string>? invalidatedList = null;
        ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.String);
        while (reader.HasNext(arrayEnd))
        {
            if (invalidatedList == null)
            {
                invalidatedList = new List<string>();
            }
            var property = reader.ReadString();
            switch (property)
            {
                case "NActions":
                      invalidatedList.Add("NActions");
                      break;
            }
        }
        return invalidatedList?.ToArray() ?? Array.Empty<string>();
    }
}
