/*
 * Serializable Chrome tab identifier that holds a tab id and pipe name, and ToObject turns it back
 * into a ChromeBrowser.
 */
using System.Runtime.Serialization;

namespace Web.Core.Browsers.Chromium
{

    [DataContract]
    public sealed class ChromeBrowserIdentifier: ChromiumBrowserIdentifier
    {
        public ChromeBrowserIdentifier(int tabId, string pipeName): base(tabId, pipeName){}

        public override ChromiumBrowser ToObject()
        {
            // Each call builds a new ChromeBrowser and caches nothing.
            return new ChromeBrowser(this.TabId, this.PipeName);
        }
    }
}
