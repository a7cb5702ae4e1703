/*
 * SessionDbus holds one connection and destination and hands them to the A11yBus and A11yStatus
 * proxies it creates for a path. A11yBus asks for the accessibility bus address as a string.
 * A11yStatus reads and writes its two boolean switches through the standard
 * org.freedesktop.DBus.Properties Get and Set calls. Each call returns a task that completes with
 * the reply.
 */
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

#nullable enable

namespace Activities.Desktop.Linux.Core;

/// <summary>
/// The accessibility launcher on the session bus (org.a11y.Bus): where the accessibility bus is,
/// and the switches that make toolkits publish their trees.
/// </summary>
internal class SessionDbus(Connection connection, string destination)
{
    public Connection Connection { get; } = connection;

    public string Destination { get; } = destination;

    public A11yBus CreateBus(ObjectPath path) => new(this, path);

    public A11yStatus CreateStatus(ObjectPath path) => new(this, path);
}

/// <summary>Proxy of org.a11y.Bus: the address of the accessibility bus.</summary>
internal class A11yBus(SessionDbus service, ObjectPath path)
{
    private const string __Interface = "org.a11y.Bus";

    public Task<string> GetAddressAsync()
    {
        var connection = service.Connection;
        var writer = connection.GetMessageWriter();
        // GetAddress takes no arguments, so the header carries no signature and no body is
        // written.
        writer.WriteMethodCallHeader(destination: service.Destination, path: path, @interface: __Interface, member: "GetAddress");
        return connection.CallMethodAsync(writer.CreateMessage(), static (Message m, object? _) => m.GetBodyReader().ReadString(), null);
    }
}

/// <summary>Proxy of org.a11y.Status: the IsEnabled and ScreenReaderEnabled switches.</summary>
internal class A11yStatus(SessionDbus service, ObjectPath path)
{
    private const string __Interface = "org.a11y.Status";

    public Task<bool> GetIsEnabledAsync() => GetAsync("IsEnabled");

    public Task SetIsEnabledAsync(bool value) => SetAsync("IsEnabled", value);

    public Task<bool> GetScreenReaderEnabledAsync() => GetAsync("ScreenReaderEnabled");

    public Task SetScreenReaderEnabledAsync(bool value) => SetAsync("ScreenReaderEnabled", value);

    private Task<bool> GetAsync(string property)
    {
        var connection = service.Connection;
        var writer = connection.GetMessageWriter();
        // Get takes two strings, the interface name and then the property name, which is why the
        // signature is "ss" and the two writes follow in that order.
        writer.WriteMethodCallHeader(destination: service.Destination, path: path, @interface: "org.freedesktop.DBus.Properties", member: "Get", signature: "ss");
        writer.WriteString(__Interface);
        writer.WriteString(property);
        return connection.CallMethodAsync(writer.CreateMessage(), static (Message m, object? _) =>
        {
            var reader = m.GetBodyReader();
            // The reply is a variant, so its signature is read first and checked against "b"
            // before the bool is read. A property of any other type fails here.
            reader.ReadSignature("b");
            return reader.ReadBool();
        }, null);
    }

    private Task SetAsync(string property, bool value)
    {
        var connection = service.Connection;
        var writer = connection.GetMessageWriter();
        writer.WriteMethodCallHeader(destination: service.Destination, path: path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        writer.WriteString(__Interface);
        writer.WriteString(property);
        // Set takes a variant as its third argument, written as its signature "b" followed by the
        // bool itself.
        writer.WriteSignature("b");
        writer.WriteBool(value);
        return connection.CallMethodAsync(writer.CreateMessage());
    }
}
