namespace PluginInstaller.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UIElements {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal UIElements() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PluginInstaller.Resources.UIElements", typeof(UIElements).Assembly);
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
        ///   Looks up a localized string similar to {0}.
        /// </summary>
        public static string SettingsScreen_PlugginTitle {
            get {
                return ResourceManager.GetString("SettingsScreen_PlugginTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extensions and web drivers.
        /// </summary>
        public static string MainWindow_Title {
            get {
                return ResourceManager.GetString("MainWindow_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browser extensions.
        /// </summary>
        public static string MainWindow_BrowserExtensions {
            get {
                return ResourceManager.GetString("MainWindow_BrowserExtensions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selenium web drivers.
        /// </summary>
        public static string MainWindow_WebDrivers {
            get {
                return ResourceManager.GetString("MainWindow_WebDrivers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remote session add-ons.
        /// </summary>
        public static string MainWindow_AddOns {
            get {
                return ResourceManager.GetString("MainWindow_AddOns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install the Chrome extension from its .crx package.
        /// </summary>
        public static string MainWindow_UseCrx {
            get {
                return ResourceManager.GetString("MainWindow_UseCrx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check again.
        /// </summary>
        public static string MainWindow_CheckAgain {
            get {
                return ResourceManager.GetString("MainWindow_CheckAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installing….
        /// </summary>
        public static string MainWindow_Installing {
            get {
                return ResourceManager.GetString("MainWindow_Installing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install.
        /// </summary>
        public static string ExtensionPanel_Install {
            get {
                return ResourceManager.GetString("ExtensionPanel_Install", resourceCulture);
            }
        }
    }
}
