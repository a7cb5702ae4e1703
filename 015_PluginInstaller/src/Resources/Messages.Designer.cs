namespace PluginInstaller.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Messages() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginInstaller.Resources.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Google Chrome extension.
        /// </summary>
        public static string ExtensionTypes_Chrome {
            get {
                return ResourceManager.GetString("ExtensionTypes_Chrome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mozilla Firefox extension.
        /// </summary>
        public static string ExtensionTypes_Firefox {
            get {
                return ResourceManager.GetString("ExtensionTypes_Firefox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yandex Browser extension.
        /// </summary>
        public static string ExtensionTypes_Yandex {
            get {
                return ResourceManager.GetString("ExtensionTypes_Yandex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Java Access Bridge.
        /// </summary>
        public static string ExtensionTypes_Java {
            get {
                return ResourceManager.GetString("ExtensionTypes_Java", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Google Chrome.
        /// </summary>
        public static string ExtensionTypes_SeleniumChrome {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumChrome", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Mozilla Firefox.
        /// </summary>
        public static string ExtensionTypes_SeleniumFirefox {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumFirefox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Yandex Browser.
        /// </summary>
        public static string ExtensionTypes_SeleniumYandex {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumYandex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Microsoft Edge (Chromium).
        /// </summary>
        public static string ExtensionTypes_SeleniumEdgeChromium {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumEdgeChromium", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Microsoft Edge (legacy).
        /// </summary>
        public static string ExtensionTypes_SeleniumEdge {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumEdge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Internet Explorer.
        /// </summary>
        public static string ExtensionTypes_SeleniumInternetExplorer {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumInternetExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium driver for Opera.
        /// </summary>
        public static string ExtensionTypes_SeleniumOpera {
            get {
                return ResourceManager.GetString("ExtensionTypes_SeleniumOpera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote Desktop add-on.
        /// </summary>
        public static string ExtensionTypes_RemoteDesktop {
            get {
                return ResourceManager.GetString("ExtensionTypes_RemoteDesktop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Citrix Workspace add-on.
        /// </summary>
        public static string ExtensionTypes_CitrixWorkspace {
            get {
                return ResourceManager.GetString("ExtensionTypes_CitrixWorkspace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Citrix remote executor.
        /// </summary>
        public static string ExtensionTypes_CitrixRemoteExecutor {
            get {
                return ResourceManager.GetString("ExtensionTypes_CitrixRemoteExecutor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        public static string Extension_Installed {
            get {
                return ResourceManager.GetString("Extension_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not installed.
        /// </summary>
        public static string Extension_NotInstalled {
            get {
                return ResourceManager.GetString("Extension_NotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is not supported on this system..
        /// </summary>
        public static string Extension_NotSupported {
            get {
                return ResourceManager.GetString("Extension_NotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The installation failed: {0}.
        /// </summary>
        public static string Extension_InstallFailed {
            get {
                return ResourceManager.GetString("Extension_InstallFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installs the driver in {0}, where the web steps look for it..
        /// </summary>
        public static string Driver_Description {
            get {
                return ResourceManager.GetString("Driver_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No {0} driver is published for this system..
        /// </summary>
        public static string Driver_NotPublished {
            get {
                return ResourceManager.GetString("Driver_NotPublished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} driver is installed in {1}..
        /// </summary>
        public static string Driver_Installed {
            get {
                return ResourceManager.GetString("Driver_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Registers the extension for the browser in {0}; the browser loads it at its next start..
        /// </summary>
        public static string BrowserExtension_Description {
            get {
                return ResourceManager.GetString("BrowserExtension_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The extension is registered for {0}. Restart the browser to load it..
        /// </summary>
        public static string BrowserExtension_Installed {
            get {
                return ResourceManager.GetString("BrowserExtension_Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Microsoft Edge extension.
        /// </summary>
        public static string ExtensionTypes_Edge {
            get {
                return ResourceManager.GetString("ExtensionTypes_Edge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Citrix client add-on.
        /// </summary>
        public static string ExtensionTypes_CitrixClient {
            get {
                return ResourceManager.GetString("ExtensionTypes_CitrixClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Citrix client add-on (64-bit).
        /// </summary>
        public static string ExtensionTypes_CitrixClient64 {
            get {
                return ResourceManager.GetString("ExtensionTypes_CitrixClient64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows Remote Desktop client add-on.
        /// </summary>
        public static string ExtensionTypes_WindowsRdpClient {
            get {
                return ResourceManager.GetString("ExtensionTypes_WindowsRdpClient", resourceCulture);
            }
        }
    }
}
