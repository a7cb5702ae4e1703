/*
 * Wraps the AT-SPI Application interface of an accessible object on the accessibility bus. It
 * follows the same pattern as the other generated wrappers. GetLocale is a direct method call. The
 * four properties, ToolkitName, Version, AtspiVersion and Id, are set one by one through
 * org.freedesktop.DBus.Properties.Set and read through Get or GetAll. The static readers at the
 * end parse GetAll replies and PropertiesChanged signals into ApplicationProperties, tracking
 * which names arrived so that a change handler can tell set fields from defaults.
 */
namespace Activities.Desktop.Linux.Core;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Tmds.DBus.Protocol;

class Application : AccessibilityBaseObject
{
    /// <summary>
    /// Used both as the header interface for GetLocale and as the interface-name argument of every
    /// Properties Set, Get and GetAll message here.
    /// </summary>
    public const string Interface = "org.a11y.atspi.Application";
    public Application(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
    {}
    /// <summary>
    /// The single unsigned argument is written with WriteUInt32 to match the header signature "u".
    /// The string reply is read by ReadMessage_s through the object passed as state.
    /// </summary>
    public Task<string> GetLocaleAsync(uint lctype)
    {
        return Connection.CallMethodAsync(CreateGetLocaleMessage(lctype), (Message m, object? s) => ReadMessage_s(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateGetLocaleMessage(uint lctype)
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(Service.Destination, Path, Interface, "GetLocale", "u");
            writer.WriteUInt32(lctype);
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// Builds a Properties.Set call. Its "ssv" body is written as interface, property name
    /// "ToolkitName", then a variant with signature "s" and the string. Changing either the
    /// signature or the write call alone would leave the variant describing a value it does not
    /// hold.
    /// </summary>
    public Task SetToolkitNameAsync(string value)
    {
        // Passes no reply reader, so completion of the task is the only result.
        return Connection.CallMethodAsync(CreateSetToolkitNameMessage());
        MessageBuffer CreateSetToolkitNameMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                Service.Destination,
                Path,
                "org.freedesktop.DBus.Properties",
                "Set",
                "ssv");
            writer.WriteString(Interface);
            writer.WriteString("ToolkitName");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }
    }
    public Task SetVersionAsync(string value)
    {
        return Connection.CallMethodAsync(CreateSetVersionMessage());
        MessageBuffer CreateSetVersionMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                Service.Destination,
                Path,
                "org.freedesktop.DBus.Properties",
                "Set",
                "ssv");
            writer.WriteString(Interface);
            writer.WriteString("Version");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }
    }
    public Task SetAtspiVersionAsync(string value)
    {
        return Connection.CallMethodAsync(CreateSetAtspiVersionMessage());
        MessageBuffer CreateSetAtspiVersionMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                Service.Destination,
                Path,
                "org.freedesktop.DBus.Properties",
                "Set",
                "ssv");
            writer.WriteString(Interface);
            writer.WriteString("AtspiVersion");
            writer.WriteSignature("s");
            writer.WriteString(value);
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// Id is the only integer property in this interface. Its variant is written with signature "i"
    /// and WriteInt32, unlike the three string setters above.
    /// </summary>
    public Task SetIdAsync(int value)
    {
        return Connection.CallMethodAsync(CreateSetIdMessage());
        MessageBuffer CreateSetIdMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                Service.Destination,
                Path,
                "org.freedesktop.DBus.Properties",
                "Set",
                "ssv");
            writer.WriteString(Interface);
            writer.WriteString("Id");
            writer.WriteSignature("i");
            writer.WriteInt32(value);
            return writer.CreateMessage();
        }
    }
    /// <summary>
    /// Each getter sends a Properties.Get for one name. String properties are read with
    /// ReadMessage_v_s and Id with ReadMessage_v_i, so the reader has to match the property's type.
    /// </summary>
    public Task<string> GetToolkitNameAsync()
        => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ToolkitName"), (m, o) => ReadMessage_v_s(m, (AccessibilityBaseObject)o!), this);
    public Task<string> GetVersionAsync()
        => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Version"), (m, o) => ReadMessage_v_s(m, (AccessibilityBaseObject)o!), this);
    public Task<string> GetAtspiVersionAsync()
        => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "AtspiVersion"), (m, o) => ReadMessage_v_s(m, (AccessibilityBaseObject)o!), this);
    public Task<int> GetIdAsync()
        => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "Id"), (m, o) => ReadMessage_v_i(m, (AccessibilityBaseObject)o!), this);
    public Task<ApplicationProperties> GetPropertiesAsync()
        => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), (m, s) => ReadMessage(m, (AccessibilityBaseObject)s!), this);
    /// <summary>
    /// Passes this interface name and ReadMessage_Changes to the base WatchPropertiesChangedAsync.
    /// The handler then receives the parsed ApplicationProperties together with the changed and
    /// invalidated names.
    /// </summary>
    public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ApplicationProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => WatchPropertiesChangedAsync(Interface, (m, s) => ReadMessage_Changes(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);
    /// <summary>
    /// Reads an a{sv} dictionary entry by entry, matching each name against the four known
    /// properties. Each known property checks the variant signature it expects: "s" for the three
    /// strings and "i" for Id. For example, entries {Version: "2.1", Id: 7} set those two fields,
    /// leave ToolkitName and AtspiVersion at their defaults, and add "Version" and "Id" to
    /// changedList when one is given.
    /// </summary>
    static ApplicationProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
    {
        var props = new ApplicationProperties();
        // The array start is read with DBusType.Struct because dictionary entries use struct
        // alignment.
        ArrayEnd arrayEnd = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(arrayEnd))
        {
            var property = reader.ReadString();
            switch (property)
            {
                case "ToolkitName":
                    reader.ReadSignature("s");
                    props.ToolkitName = reader.ReadString();
                    changedList?.Add("ToolkitName");
                    break;
                case "Version":
                    reader.ReadSignature("s");
                    props.Version = reader.ReadString();
                    changedList?.Add("Version");
                    break;
                case "AtspiVersion":
                    reader.ReadSignature("s");
                    props.AtspiVersion = reader.ReadString();
                    changedList?.Add("AtspiVersion");
                    break;
                case "Id":
                    reader.ReadSignature("i");
                    props.Id = reader.ReadInt32();
                    changedList?.Add("Id");
                    break;
                // An unrecognised name still has its variant read so that the next entry's name is
                // read from the right place. Skipping this would throw off every later entry.
                default:
                    reader.ReadVariantValue();
                    break;
            }
        }

        return props;
    }
    /// <summary>
    /// Parses a GetAll reply. No change list is passed, so only the property values are collected.
    /// </summary>
    internal static ApplicationProperties ReadMessage(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        return ReadProperties(ref reader);
    }
    /// <summary>
    /// Follows the PropertiesChanged layout (s a{sv} as): the interface name, then the changed
    /// dictionary, then the invalidated names. This order is why the reader is passed by ref
    /// through both helpers in turn.
    /// </summary>
    internal static PropertyChanges<ApplicationProperties> ReadMessage_Changes(Message message, AccessibilityBaseObject _)
    {
        var reader = message.GetBodyReader();
        var iface = reader.ReadString();
        var changedList = new List<string>();
        var changed = ReadProperties(ref reader, changedList);
        return new PropertyChanges<ApplicationProperties>(changed, changedList.ToArray(), ReadInvalidatedProperties(ref reader));
    }
    /// <summary>
    /// Returns only the four known property names, in arrival order, with repeats kept and any
    /// other name dropped. The list is created lazily on the first entry, so an empty array yields
    /// Array.Empty. For example, invalidated ["Id", "Foo"] returns ["Id"].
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
                case "ToolkitName":
                      invalidatedList.Add("ToolkitName");
                      break;
                case "Version":
                      invalidatedList.Add("Version");
                      break;
                case "AtspiVersion":
                      invalidatedList.Add("AtspiVersion");
                      break;
                case "Id":
                      invalidatedList.Add("Id");
                      break;
            }
        }
        return invalidatedList?.ToArray() ?? Array.Empty<string>();
    }
}
