namespace Activities.Web.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Activities.Web.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to Web &gt; Browser
        /// </summary>
        public static string WebBrowserActivity_Path {
            get {
                return ResourceManager.GetString("WebBrowserActivity_Path", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Browser
        /// </summary>
        public static string Browser_ScreenName {
            get {
                return ResourceManager.GetString("Browser_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The browser tab the step works in, as a launch step put it into a variable.
        /// </summary>
        public static string Browser_Description {
            get {
                return ResourceManager.GetString("Browser_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The variable that receives the launched or attached browser tab.
        /// </summary>
        public static string LaunchBrowser_Browser_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_Browser_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to URL
        /// </summary>
        public static string LaunchBrowser_URL_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_URL_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The page the browser opens; blank for none.
        /// </summary>
        public static string LaunchBrowser_URL_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_URL_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Launch arguments
        /// </summary>
        public static string LaunchBrowser_LaunchArgs_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_LaunchArgs_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Command-line arguments for the browser.
        /// </summary>
        public static string LaunchBrowser_LaunchArgs_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_LaunchArgs_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Incognito
        /// </summary>
        public static string LaunchBrowser_IncognitoMode_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_IncognitoMode_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Whether the browser opens a private window.
        /// </summary>
        public static string LaunchBrowser_IncognitoMode_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_IncognitoMode_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tab title
        /// </summary>
        public static string LaunchBrowser_TabHeader_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_TabHeader_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The title of the tab to attach to.
        /// </summary>
        public static string LaunchBrowser_TabHeader_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_TabHeader_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tab URL
        /// </summary>
        public static string LaunchBrowser_TabUrl_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_TabUrl_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The address of the tab to attach to.
        /// </summary>
        public static string LaunchBrowser_TabUrl_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_TabUrl_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exact match
        /// </summary>
        public static string LaunchBrowser_ExactMatch_ScreenName {
            get {
                return ResourceManager.GetString("LaunchBrowser_ExactMatch_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Whether the tab's address must equal the given one, rather than contain it.
        /// </summary>
        public static string LaunchBrowser_ExactMatch_Description {
            get {
                return ResourceManager.GetString("LaunchBrowser_ExactMatch_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timeout
        /// </summary>
        public static string Timeout_ScreenName {
            get {
                return ResourceManager.GetString("Timeout_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to How many seconds to wait.
        /// </summary>
        public static string Timeout_Description {
            get {
                return ResourceManager.GetString("Timeout_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search by
        /// </summary>
        public static string SearchBy_ScreenName {
            get {
                return ResourceManager.GetString("SearchBy_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to What the search string is: an XPath, an id, a class or a name.
        /// </summary>
        public static string SearchBy_Description {
            get {
                return ResourceManager.GetString("SearchBy_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search string
        /// </summary>
        public static string SearchString_ScreenName {
            get {
                return ResourceManager.GetString("SearchString_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The element to look for.
        /// </summary>
        public static string SearchString_Description {
            get {
                return ResourceManager.GetString("SearchString_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click element
        /// </summary>
        public static string ClickElement_ScreenName {
            get {
                return ResourceManager.GetString("ClickElement_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clicks an element of the page.
        /// </summary>
        public static string ClickElement_Description {
            get {
                return ResourceManager.GetString("ClickElement_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send keys
        /// </summary>
        public static string SendKeysInElement_ScreenName {
            get {
                return ResourceManager.GetString("SendKeysInElement_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Types text into an element of the page.
        /// </summary>
        public static string SendKeysInElement_Description {
            get {
                return ResourceManager.GetString("SendKeysInElement_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Keys
        /// </summary>
        public static string SendKeysInElement_Keys_ScreenName {
            get {
                return ResourceManager.GetString("SendKeysInElement_Keys_ScreenName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The text to type.
        /// </summary>
        public static string SendKeysInElement_Keys_Description {
            get {
                return ResourceManager.GetString("SendKeysInElement_Keys_Description", resourceCulture);
            }
        }
    }
}
