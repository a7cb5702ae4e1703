using Tmds.DBus.Protocol;

namespace Activities.Desktop.Linux.Core
{
    // Proxies of the AT-SPI interfaces that the provider can create but calls no method of.

    /// <summary>DBus interface proxy for: org.a11y.atspi.DeviceEventController</summary>
    internal class DeviceEventController : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.DeviceEventController";

        public DeviceEventController(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
    }

    /// <summary>DBus interface proxy for: org.a11y.atspi.DeviceEventListener</summary>
    internal class DeviceEventListener : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.DeviceEventListener";

        public DeviceEventListener(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
    }

    /// <summary>DBus interface proxy for: org.a11y.atspi.Document</summary>
    internal class Document : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Document";

        public Document(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
    }

    /// <summary>DBus interface proxy for: org.a11y.atspi.Hyperlink</summary>
    internal class Hyperlink : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Hyperlink";

        public Hyperlink(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
    }

    /// <summary>DBus interface proxy for: org.a11y.atspi.Hypertext</summary>
    internal class Hypertext : AccessibilityBaseObject
    {
        public const string Interface = "org.a11y.atspi.Hypertext";

        public Hypertext(AccessibilityBusConnection service, ObjectPath path) : base(service, path)
        { }
    }
}
