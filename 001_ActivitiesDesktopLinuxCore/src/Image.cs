/*
 * Proxy for the AT-SPI Image interface on one accessible object. The extents, position and size
 * queries are built by local functions inside each public method, sent with
 * Connection.CallMethodAsync, and decoded by an inherited ReadMessage_* reader. The description
 * and locale properties are read through the standard Properties Get and GetAll calls and written
 * through Properties.Set. ReadProperties serves both the GetAll reply and the PropertiesChanged
 * signal, and ReadInvalidated finishes that signal by collecting the invalidated names it
 * recognizes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;
using System;
using System.Collections.Generic;
using Tmds.DBus.Protocol;
using System;

namespace Activities.Desktop.Linux.Core
{
    internal class Image : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Image";

        public Image(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        {}

        /// <summary>
        /// The reply lambda is static and cannot capture, so this object is passed as the state
        /// argument and cast back; the reader ignores it.
        /// </summary>
        public Task<(int X, int Y, int Width, int Height)> GetImageExtentsAsync(uint coordType)
        {
            // GetImageExtents method
            return Connection.CallMethodAsync(CreateGetImageExtentsMessage(), static (Message m, object? s) => ReadMessage_riiiiz(m, (AccessibilityBaseObject)s!), this);

            // This runs as the argument to CallMethodAsync, so the whole message is written before
            // the call is sent; coordType is written unchanged as a uint32.
            MessageBuffer CreateGetImageExtentsMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "u",
                    member: "GetImageExtents");
                writer.WriteUInt32(coordType);
                return writer.CreateMessage();
            }
        }

        public Task<(int X, int Y)> GetImagePositionAsync(uint coordType)
        {
            // GetImagePosition method
            return Connection.CallMethodAsync(CreateGetImagePositionMessage(), static (Message m, object? s) => ReadMessage_ii(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetImagePositionMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: "u",
                    member: "GetImagePosition");
                writer.WriteUInt32(coordType);
                return writer.CreateMessage();
            }
        }

        public Task<(int Width, int Height)> GetImageSizeAsync()
        {
            // GetImageSize method
            return Connection.CallMethodAsync(CreateGetImageSizeMessage(), static (Message m, object? s) => ReadMessage_ii(m, (AccessibilityBaseObject)s!), this);

            MessageBuffer CreateGetImageSizeMessage()
            {
                var writer = Connection.GetMessageWriter();
                // A default signature means GetImageSize carries no arguments and an empty body.
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: Interface,
                    signature: default,
                    member: "GetImageSize");
                return writer.CreateMessage();
            }
        }

        /// <summary>
        /// Set replies carry no value, so no reader is passed and the task only reports completion
        /// or failure.
        /// </summary>
        public Task SetImageDescriptionAsync(string value)
        {
            // Set ImageDescription property
            return Connection.CallMethodAsync(CreateSetImageDescriptionMessage());

            MessageBuffer CreateSetImageDescriptionMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("ImageDescription");
                // Properties.Set takes the interface name, the property name and a variant, so the
                // value is written as its signature "s" followed by the string.
                writer.WriteSignature("s"u8);
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        public Task SetImageLocaleAsync(string value)
        {
            // Set ImageLocale property
            return Connection.CallMethodAsync(CreateSetImageLocaleMessage());

            MessageBuffer CreateSetImageLocaleMessage()
            {
                var writer = Connection.GetMessageWriter();
                writer.WriteMethodCallHeader(
                    destination: Service.Destination,
                    path: Path,
                    @interface: "org.freedesktop.DBus.Properties",
                    signature: "ssv",
                    member: "Set");
                writer.WriteString(Interface);
                writer.WriteString("ImageLocale");
                writer.WriteSignature("s"u8);
                writer.WriteString(value);
                return writer.CreateMessage();
            }
        }

        public Task<string> GetImageDescriptionAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ImageDescription"), static (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);

        public Task<string> GetImageLocaleAsync()
            => Connection.CallMethodAsync(CreateGetPropertyMessage(Interface, "ImageLocale"), static (Message m, object? s) => ReadMessage_v_s(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// GetAll returns every Image property in one a{sv} reply, decoded by ReadMessage_ac6z into
        /// an ImageProperties.
        /// </summary>
        public Task<ImageProperties> GetPropertiesAsync()
            => Connection.CallMethodAsync(CreateGetAllPropertiesMessage(Interface), static (Message m, object? s) => ReadMessage_ac6z(m, (AccessibilityBaseObject)s!), this);

        /// <summary>
        /// Wraps the base watcher with ReadMessage_c, so the handler receives a typed
        /// ImageProperties together with the changed and invalidated names.
        /// </summary>
        public ValueTask<IDisposable> WatchPropertiesChangedAsync(Action<Exception?, PropertyChanges<ImageProperties>> handler, bool emitOnCapturedContext = true, ObserverFlags flags = ObserverFlags.None)
            => WatchPropertiesChangedAsync(Interface, static (Message m, object? s) => ReadMessage_c(m, (AccessibilityBaseObject)s!), handler, emitOnCapturedContext, flags);

        /// <summary>
        /// Reads an a{sv} dictionary at the reader's current position, where each entry is a name
        /// followed by a variant. Recognized names fill the matching field and, when changedList is
        /// given, are recorded there; properties absent from the dictionary keep their
        /// ImageProperties defaults.
        /// </summary>
        private static ImageProperties ReadProperties(ref Reader reader, List<string>? changedList = null)
        {
            var properties = new ImageProperties();
            // Dictionary entries use struct alignment, which is why the array is opened with
            // DBusType.Struct.
            var headersEnd = reader.ReadArrayStart(DBusType.Struct);
            while (reader.HasNext(headersEnd))
            {
                switch (reader.ReadString())
                {
                    case "ImageDescription":
                        reader.ReadSignature("s"u8);
                        properties.ImageDescription = reader.ReadString();
                        changedList?.Add("ImageDescription");
                        break;
                    case "ImageLocale":
                        reader.ReadSignature("s"u8);
                        properties.ImageLocale = reader.ReadString();
                        changedList?.Add("ImageLocale");
                        break;
                    default:
                        // Unknown names still have their variant skipped so the reader stays on
                        // the next entry; otherwise the next ReadString would start inside this
                        // value.
                        reader.ReadVariantValue();
                        break;
                }
            }
            return properties;
        }

        internal static ImageProperties ReadMessage_ac6z(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            return ReadProperties(ref reader);
        }

        internal static PropertyChanges<ImageProperties> ReadMessage_c(Message message, AccessibilityBaseObject _)
        {
            var reader = message.GetBodyReader();
            // PropertiesChanged begins with the interface name, which is read and dropped so the
            // reader reaches the changed dictionary.
            reader.ReadString();
            var changedList = new List<string>();
            // C# evaluates arguments left to right, so ReadProperties consumes the dictionary
            // before ReadInvalidated reads the trailing array; swapping them would misread the
            // body. Example: a signal changing ImageLocale and invalidating ImageDescription
            // yields changed ["ImageLocale"] and invalidated ["ImageDescription"].
            return new PropertyChanges<ImageProperties>(ReadProperties(ref reader, changedList), changedList.ToArray(), ReadInvalidated(ref reader));
        }

        /// <summary>
        /// Reads the array of invalidated names and keeps only ImageDescription and ImageLocale;
        /// other names are read and dropped.
        /// </summary>
        internal static string[] ReadInvalidated(ref Reader reader)
        {
            List<string>? invalidatedList = null;
            var invalidatedEnd = reader.ReadArrayStart(DBusType.String);
            while (reader.HasNext(invalidatedEnd))
            {
                // The list is created on the first element, so an empty array allocates nothing.
                invalidatedList ??= new List<string>();
                switch (reader.ReadString())
                {
                    case "ImageDescription":
                        invalidatedList.Add("ImageDescription");
                        break;
                    case "ImageLocale":
                        invalidatedList.Add("ImageLocale");
                        break;
                }
            }
            // An empty array returns the shared empty array, while a non-empty array with no
            // recognized names returns a new zero-length array from ToArray.
            return invalidatedList?.ToArray() ?? global::System.Array.Empty<string>();
        }
    }
}
