/*
 * Wraps the AT-SPI "org.a11y.atspi.Value" D-Bus interface for one accessible object, and provides
 * a factory that binds proxy objects to a connection and a bus name. Setters build
 * org.freedesktop.DBus.Properties.Set calls by hand. Getters send a Get or GetAll message made by
 * the base class and decode the reply in static reader callbacks, which receive the Value instance
 * as state. Property-change signals are decoded by the same ReadProperties loop used for GetAll,
 * followed by the array of invalidated names. Each proxy made by AccessibilityBusConnection is
 * given that same factory object, which carries its Connection and Destination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;


namespace Activities.Desktop.Linux.Core;


/// <summary>
/// Proxy for the Value interface at one object path, with async get and set calls for its five
/// properties (MinimumValue, MaximumValue, MinimumIncrement, CurrentValue, Text).
/// </summary>
internal class Value : AccessibilityBaseObject
{
    public const string Interface = "org.a11y.atspi.Value";
    
    /// <summary>
    /// Connection, Service and Path used below come from the base class through the service and
    /// path passed here.
    /// </summary>
    public Value(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
    { }
    public Task SetMinimumValueAsync(double value)
    {
        var message = Connection.GetMessageWriter();
        // The "ssv" body is the interface name, the property name, and a variant holding the new
        // value, written in exactly that order by the next four calls.
        message.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        message.WriteString(Interface);
        message.WriteString("MinimumValue");
        // A variant is encoded as its own type signature followed by the value, so "d" must be
        // written before the double.
        message.WriteSignature("d");
        message.WriteDouble(value);
        // The returned task completes when the bus replies to the Set call; no result body is
        // read.
        return Connection.CallMethodAsync(message.CreateMessage());
    }

    /// <summary>
    /// Same Set sequence as above, targeting MaximumValue.
    /// </summary>
    public Task SetMaximumValueAsync(double value)
    {
        var message = Connection.GetMessageWriter();
        message.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        message.WriteString(Interface);
        message.WriteString("MaximumValue");
        message.WriteSignature("d");
        message.WriteDouble(value);
        return Connection.CallMethodAsync(message.CreateMessage());
    }

    /// <summary>
    /// Same Set sequence, targeting MinimumIncrement.
    /// </summary>
    public Task SetMinimumIncrementAsync(double value)
    {
        var message = Connection.GetMessageWriter();
        message.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        message.WriteString(Interface);
        message.WriteString("MinimumIncrement");
        message.WriteSignature("d");
        message.WriteDouble(value);
        return Connection.CallMethodAsync(message.CreateMessage());
    }

    /// <summary>
    /// Same Set sequence, targeting CurrentValue.
    /// </summary>
    public Task SetCurrentValueAsync(double value)
    {
        var message = Connection.GetMessageWriter();
        message.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        message.WriteString(Interface);
        message.WriteString("CurrentValue");
        message.WriteSignature("d");
        message.WriteDouble(value);
        return Connection.CallMethodAsync(message.CreateMessage());
    }

    /// <summary>
    /// Text is the only string property, so the variant signature is "s" and the value is written
    /// with WriteString.
    /// </summary>
    public Task SetTextAsync(string value)
    {
        var message = Connection.GetMessageWriter();
        message.WriteMethodCallHeader(destination: Service.Destination, path: Path, @interface: "org.freedesktop.DBus.Properties", member: "Set", signature: "ssv");
        message.WriteString(Interface);
        message.WriteString("Text");
        message.WriteSignature("s");
        message.WriteString(value);
        return Connection.CallMethodAsync(message.CreateMessage());
    }
    /// <summary>
    /// The Get reply holds a single variant, which ReadMessage_v_d unwraps to a double. Passing
    /// this as state lets the lambda stay static and avoid a closure allocation.
    /// </summary>
    public Task<double> GetMinimumValueAsync()
        => Connection.CallMethodAsync(
            CreateGetPropertyMessage(Interface, "MinimumValue"), 
            static (Message m, object? s) => ReadMessage_v_d(m, (Value)s!),
            this); 
    public Task<double> GetMaximumValueAsync()
        => Connection.CallMethodAsync(
            CreateGetPropertyMessage(Interface, "MaximumValue"), 
            static (Message m, object? s) => ReadMessage_v_d(m, (Value)s!),
            this); 
    public Task<double> GetMinimumIncrementAsync()
        => Connection.CallMethodAsync(
            CreateGetPropertyMessage(Interface, "MinimumIncrement"), 
            static (Message m, object? s) => ReadMessage_v_d(m, (Value)s!),
            this); 
    public Task<double> GetCurrentValueAsync()
        => Connection.CallMethodAsync(
            CreateGetPropertyMessage(Interface, "CurrentValue"), 
            static (Message m, object? s) => ReadMessage_v_d(m, (Value)s!),
            this); 
    /// <summary>
    /// Same pattern as the double getters, but ReadMessage_v_s unwraps a string variant.
    /// </summary>
    public Task<string> GetTextAsync()
        => Connection.CallMethodAsync(
            CreateGetPropertyMessage(Interface, "Text"), 
            static (Message m, object? s) => ReadMessage_v_s(m, (Value)s!),
            this); 

    /// <summary>
    /// GetAll returns every property of Interface in one a{sv} reply, parsed by ReadMessage into a
    /// ValueProperties.
    /// </summary>
    public Task<ValueProperties> GetPropertiesAsync()
        => Connection.CallMethodAsync(
            CreateGetAllPropertiesMessage(Interface), 
            static (Message m, object? s) => ReadMessage(m, (Value)s!), 
            this);

    /// <summary>
    /// Subscribes to property-change signals for Interface and decodes each one with
    /// ReadMessagePropertyChanges before calling handler. Disposing the returned object ends the
    /// subscription.
    /// </summary>
    public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ValueProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
        => WatchPropertiesChangedAsync(Interface, static (Message m, object? s) => ReadMessagePropertyChanges(m, (Value)s!), handler, emitOnCapturedContext, flags);

    /// <summary>
    /// Walks an a{sv} dictionary whose entries are read as struct-aligned pairs: a key, then the
    /// variant's signature, then its value. Unknown keys have their variant skipped so the reader
    /// stays positioned at the next entry. Properties absent from the message keep their default
    /// values. Example: entries {"CurrentValue": 3.5, "Foo": 1} give CurrentValue = 3.5, skip Foo,
    /// and leave the other four fields at their defaults.
    /// </summary>
    private static ValueProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
    {
        ValueProperties props = new ValueProperties();
        var headers = reader.ReadArrayStart(DBusType.Struct);
        while (reader.HasNext(headers))
        {
            switch (reader.ReadString())
            {
                case "MinimumValue":
                    reader.ReadSignature("d");
                    props.MinimumValue = reader.ReadDouble();
                    // changedList is only passed in the signal path, where it records which names
                    // actually arrived. GetAll callers leave it null.
                    if (changedList is not null) { changedList.Add("MinimumValue"); }
                    break;
                case "MaximumValue":
                    reader.ReadSignature("d");
                    props.MaximumValue = reader.ReadDouble();
                    if (changedList is not null) { changedList.Add("MaximumValue"); }
                    break;
                case "MinimumIncrement":
                    reader.ReadSignature("d");
                    props.MinimumIncrement = reader.ReadDouble();
                    if (changedList is not null) { changedList.Add("MinimumIncrement"); }
                    break;
                case "CurrentValue":
                    reader.ReadSignature("d");
                    props.CurrentValue = reader.ReadDouble();
                    if (changedList is not null) { changedList.Add("CurrentValue"); }
                    break;
                case "Text":
                    reader.ReadSignature("s");
                    props.Text = reader.ReadString();
                    if (changedList is not null) { changedList.Add("Text"); }
                    break;
                default:
                    // Consumes the variant of an unrecognised property so the next key can be
                    // read.
                    reader.ReadVariantValue();
                    break;
            }
        }
        return props;
    }

    /// <summary>
    /// The unused Value parameter exists only to match the callback state shape used by
    /// GetPropertiesAsync.
    /// </summary>
    internal static ValueProperties ReadMessage(Message message, Value _)
    {
        var reader = message.GetBodyReader();
        return ReadProperties(ref reader);
    }

    /// <summary>
    /// A PropertiesChanged body is (s a{sv} as): the interface name, the changed values, and the
    /// invalidated names.
    /// </summary>
    internal static PropertyChanges<ValueProperties> ReadMessagePropertyChanges(Message message, Value _)
    {
        var reader = message.GetBodyReader();
        // The interface name is discarded; it is read only to move the reader onto the dictionary.
        reader.ReadString(); // interface    
        List<string> changedList = new(), invalidatedList = new();
        // C# evaluates arguments left to right, so the changed dictionary is read before
        // ReadInvalidated consumes the trailing string array. Swapping these arguments would
        // misread the body.
        return new PropertyChanges<ValueProperties>(ReadProperties(ref reader, changedList), [.. changedList], ReadInvalidated(ref reader));
    }

    /// <summary>
    /// Reads the array of invalidated property names and keeps only the five names this interface
    /// knows. Example: ["Text", "Foo"] yields ["Text"].
    /// </summary>
    internal static string[] ReadInvalidated(ref Reader reader)
    {
        List<string>? invalidatedList = null;
        var headers = reader.ReadArrayStart(DBusType.String);
        while (reader.HasNext(headers))
        {
            if (invalidatedList is null)
            {
                // The list is created only when the array has at least one element, so an empty
                // array allocates nothing.
                invalidatedList = new List<string>();
            }
            switch (reader.ReadString())
            {
                case "MinimumValue":
                    invalidatedList.Add("MinimumValue");
                    break;
                case "MaximumValue":
                    invalidatedList.Add("MaximumValue");
                    break;
                case "MinimumIncrement":
                    invalidatedList.Add("MinimumIncrement");
                    break;
                case "CurrentValue":
                    invalidatedList.Add("CurrentValue");
                    break;
                case "Text":
                    invalidatedList.Add("Text");
                    break;
            }
        }
        // An empty or all-unknown array yields an empty array, never null.
        return invalidatedList?.ToArray() ?? [];
    }
}

/// <summary>
/// Factory that creates proxies bound to a single D-Bus connection and destination bus name. Each
/// Create call returns a new object with no caching, so two calls for the same path give two
/// distinct proxies.
/// </summary>
internal class AccessibilityBusConnection(Connection connection, string destination) : IAccessibilityBusConnection
{

    public Connection Connection { get; } = connection;

    /// <summary>
    /// Bus name written as the destination of outgoing calls, as the setters in Value do through
    /// Service.Destination.
    /// </summary>
    public string Destination { get; } = destination;

    /// <summary>
    /// Some factories return an interface type and others the concrete class, so callers get only
    /// the members of the declared return type.
    /// </summary>
    public IAccessible CreateAccessible(string path)
    {
        return new Accessible(this, path);
    }

    public IAction CreateAction(string path)
    {
        return new Action(this, path);
    }

    public Application CreateApplication(string path)
    {
        return new Application(this, path);
    }

    public Cache CreateCache(string path)
    {
        return new Cache(this, path);
    }

    public Collection CreateCollection(string path)
    {
        return new Collection(this, path);
    }

    public IComponent CreateComponent(string path)
    {
        return new Component(this, path);
    }

    public IEditableText CreateEditableText(string path)
    {
        return new EditableText(this, path);
    }

    public DeviceEventController CreateDeviceEventController(string path)
    {
        return new DeviceEventController(this, path);
    }

    public DeviceEventListener CreateDeviceEventListener(string path)
    {
        return new DeviceEventListener(this, path);
    }

    public Document CreateDocument(string path)
    {
        return new Document(this, path);
    }

    public Hyperlink CreateHyperlink(string path)
    {
        return new Hyperlink(this, path);
    }

    public Hypertext CreateHypertext(string path)
    {
        return new Hypertext(this, path);
    }

    public Image CreateImage(string path)
    {
        return new Image(this, path);
    }

    public Registry CreateRegistry(string path)
    {
        return new Registry(this, path);
    }

    public Selection CreateSelection(string path)
    {
        return new Selection(this, path);
    }

    public Socket CreateSocket(string path)
    {
        return new Socket(this, path);
    }

    public Table CreateTable(string path)
    {
        return new Table(this, path);
    }

    public TableCell CreateTableCell(string path)
    {
        return new TableCell(this, path);
    }

    public IText CreateText(string path)
    {
        return new Text(this, path);
    }

    /// <summary>
    /// Returns the Value proxy defined above for the given object path.
    /// </summary>
    public Value CreateValue(string path)
    {
        return new Value(this, path);
    }
}
