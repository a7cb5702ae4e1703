namespace Activities.Web.Chromium.Core.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ChromiumResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ChromiumResources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Activities.Web.Chromium.Core.Properties.ChromiumResources", typeof(ChromiumResources).Assembly);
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
        ///   Looks up a localized string similar to The browser did not connect to the robot. Check that the browser extension is installed and turned on.
        /// </summary>
        public static string WebHost_Error_Connection {
            get {
                return ResourceManager.GetString("WebHost_Error_Connection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The browser extension does not answer.
        /// </summary>
        public static string ChromiumBrowser_Error_ServerIsNotAvailible {
            get {
                return ResourceManager.GetString("ChromiumBrowser_Error_ServerIsNotAvailible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No tab has that address.
        /// </summary>
        public static string AttachToTabUrl_Error_TabIsNotFound {
            get {
                return ResourceManager.GetString("AttachToTabUrl_Error_TabIsNotFound", resourceCulture);
            }
        }
    }
}
