/*
 * Client-side proxy for the AT-SPI Socket D-Bus interface. Each method builds a method call
 * addressed to the service's destination and this object's path, sends it over the shared
 * connection, and returns a task. Embed and Unembed write a (string, object path) struct with the
 * base class's writer, and Embed reads the same struct type back from the reply. Embedded sends a
 * single string, and WatchAvailableAsync subscribes to the Available signal.
 */
using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core;
#pragma warning disable SA1600 // Elements should be documented

/// <summary>
/// AT-SPI socket wrapper for the IPC.
/// </summary>
internal class Socket : AccessibilityBaseObject
{
    /// <summary>
    /// The `new` modifier hides the base class's Interface constant, so the headers written here
    /// name the Socket interface.
    /// </summary>
    public new const string Interface = "org.a11y.atspi.Socket";

    public Socket(AccessibilityBusConnection service, ObjectPath path)
        : base(service, path)
    {
    }

    public Task<(string StringParam, ObjectPath ObjectParam)> EmbedAsync((string StringParam, ObjectPath ObjectParam) plug)
    {
        // `this` is passed as the state argument and cast back inside the reader, so the lambda
        // captures nothing.
        return Connection.CallMethodAsync(CreateMessage(), (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!), this);
        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "Embed",
                signature: "(so)");
            // The "(so)" signature in the header must match the struct layout this writer emits.
            WriteType_rsoz(ref writer, plug);
            return writer.CreateMessage();
        }
    }

    public Task EmbeddedAsync(string path)
    {
        // No reply reader is given, so the task carries no result.
        return Connection.CallMethodAsync(CreateMessage());
        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "Embedded",
                signature: "s");
            writer.WriteString(path);
            return writer.CreateMessage();
        }
    }

    public Task UnembedAsync((string StringParam, ObjectPath ObjectParam) plug)
    {
        return Connection.CallMethodAsync(CreateMessage());
        MessageBuffer CreateMessage()
        {
            var writer = Connection.GetMessageWriter();
            writer.WriteMethodCallHeader(
                destination: Service.Destination,
                path: Path,
                @interface: Interface,
                member: "Unembed",
                signature: "(so)");
            WriteType_rsoz(ref writer, plug);
            return writer.CreateMessage();
        }
    }

    /// <summary>
    /// The handler gets either an exception or the decoded pair, and disposing the returned object
    /// ends the subscription.
    /// </summary>
    public ValueTask<IDisposable> WatchAvailableAsync(Action<Exception?, (string StringParam, ObjectPath ObjectParam)> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => WatchSignalAsync(
            sender: Service.Destination,
            @interface: Interface,
            path: Path,
            signal: "Available",
            reader: (Message m, object? s) => ReadMessage_rsoz(m, (AccessibilityBaseObject)s!),
            handler: handler,
            emitOnCapturedContext: emitOnCapturedContext,
            flags: flags);
}
