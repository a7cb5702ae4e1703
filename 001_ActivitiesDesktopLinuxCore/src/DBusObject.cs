using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

#nullable enable

namespace Activities.Desktop.Linux.Core;

/// <summary>
/// Base of the proxies of the message bus's own objects: the service (connection and destination)
/// and the object path they call, and the readers of their replies.
/// </summary>
class DBusObject
{
    protected DBusObject(DBusService service, ObjectPath path)
    {
        Service = service;
        Path = path;
    }

    public DBusService Service { get; }

    public ObjectPath Path { get; }

    protected Connection Connection => Service.Connection;

    protected static Dictionary<string, VariantValue> ReadMessage_aesv(Message message, DBusObject _)
    {
        var reader = message.GetBodyReader();
        var result = new Dictionary<string, VariantValue>();
        var end = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(end))
        {
            var key = reader.ReadString();
            result[key] = reader.ReadVariantValue();
        }
        return result;
    }

    protected static Dictionary<string, string[]> ReadMessage_aesas(Message message, DBusObject _)
    {
        var reader = message.GetBodyReader();
        var result = new Dictionary<string, string[]>();
        var end = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(end))
        {
            var key = reader.ReadString();
            result[key] = reader.ReadArrayOfString();
        }
        return result;
    }

    protected static uint ReadMessage_u(Message message, DBusObject _)
    {
        var reader = message.GetBodyReader();
        return reader.ReadUInt32();
    }
}

/// <summary>
/// Proxy of org.freedesktop.DBus, the message bus itself.
/// </summary>
class Freedesktop : DBusObject
{
    private const string __Interface = "org.freedesktop.DBus";
    public Freedesktop(DBusService service, ObjectPath path) : base(service, path)
    {}

    /// <summary>The process id of the client that owns a bus name.</summary>
    public Task<uint> GetConnectionUnixProcessIdAsync(string busName)
    {
        return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_u(m, (DBusObject)s!), this);
        MessageBuffer CreateMessage()
        {
            var __m = Connection.GetMessageWriter();
            __m.WriteMethodCallHeader(destination: Service.Destination, path: (string)Path, @interface: __Interface, member: "GetConnectionUnixProcessID", signature: "s");
            __m.WriteString(busName);
            return __m.CreateMessage();
        }
    }
}
