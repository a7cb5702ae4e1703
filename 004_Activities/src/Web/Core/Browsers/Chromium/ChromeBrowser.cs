/*
 * Wraps one Chrome tab, or a chromium tab off Windows, either by launching a browser through Init
 * or by attaching to an existing tab found over a per-user messaging pipe. Attach paths only
 * record the tab id and pipe, while the launch constructors start a session and may then navigate.
 * GetIdentifier turns the tab id and pipe into a serializable identifier.
 */
using BR.Serialization;

namespace Web.Core.Browsers.Chromium
{
    public class ChromeBrowser : ChromiumBrowser
    {
        internal const string IncognitoArg = "--incognito";
        internal const string ProfilePathArg = "--profile-directory";

        private const string BrowserNameConst = "Chrome";
        /// <summary>
        /// Suffixing the user name gives each user account its own pipe name.
        /// </summary>
        internal static string DefaultPipeName { get; } = $"chromeMessagingPipe_{UserName}";

        /// <summary>
        /// Connects to an existing browser tab by its header.
        /// </summary>
        public static async Task<ChromeBrowser> AttachByTabHeaderAsync(string tabHeader, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            // Looks up the tab over the default pipe and passes the returned tab id and message
            // service straight to the attach constructor, so no browser is started.
            var result = await GetTabIdByHeaderAsync(DefaultPipeName, BrowserNameConst, tabHeader, timeout, cancellationToken).ConfigureAwait(false);
            return new ChromeBrowser(result.tabId, result.messageService);
        }

        /// <summary>
        /// Connects to an existing browser tab by its URL.
        /// </summary>
        public static async Task<ChromeBrowser> AttachByTabUrlAsync(string tabUrl, bool exactMatch, TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            var result = await GetTabIdByUrlAsync(DefaultPipeName, BrowserNameConst, tabUrl, exactMatch, timeout, cancellationToken).ConfigureAwait(false);
            return new ChromeBrowser(result.tabId, result.messageService);
        }

        /// <summary>
        /// Blocks on .Result with a default timeout and no cancellation, so failures surface
        /// wrapped in AggregateException.
        /// </summary>
        [Obsolete("Use AttachByTabHeaderAsync")]
        public static ChromeBrowser AttachByTabHeader(string tabHeader) => AttachByTabHeaderAsync(tabHeader, default, default).Result;

        [Obsolete("Use AttachByTabUrlAsync")]
        public static ChromeBrowser AttachByTabUrl(string tabUrl, bool exactMatch) => AttachByTabUrlAsync(tabUrl, exactMatch, default, default).Result;

        public static ChromeBrowser AttachToActiveTab()
        {
            // Synchronous lookup of the currently active tab over the same default pipe.
            var result = GetActiveTabId(DefaultPipeName, BrowserNameConst);
            return new ChromeBrowser(result.tabId, result.messageService);
        }

        public override string BrowserName => BrowserNameConst;
        public override string ProcessName
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return "chrome.exe";
                }
                else
                {
                    return "chromium";
                }
            }
        }
        public ChromeBrowser()
           : this(null, default)
        {
        }

        public ChromeBrowser(string launchArguments, CancellationToken cancellationToken)
        {
            // Launches through the base Init with --incognito as the incognito flag; the
            // parameterless constructor reaches this with null launchArguments.
            Init(DefaultPipeName, launchArguments, IncognitoArg, cancellationToken);
        }

        public ChromeBrowser(string url, int timeout_ms, CancellationToken cancellationToken)
            : this(null, url, timeout_ms, cancellationToken)
        {
        }

        public ChromeBrowser(string launchArguments, string url, int timeout_ms, CancellationToken cancellationToken)
            : this(launchArguments, cancellationToken)
        {
            // Runs only after the chained constructor has finished Init, so navigation targets the
            // freshly launched browser.
            Navigate(url, timeout_ms);
        }

        /// <summary>
        /// Attach-only constructor that sets state without calling Init, so nothing is launched.
        /// </summary>
        internal ChromeBrowser(int tabId, string pipeName)
        {
            TabId = tabId;
            CurrentPipeName = pipeName;
        }

        private ChromeBrowser(int tabId)
            : this(tabId, DefaultPipeName)
        {
        }

        public override ISerializableIdentifier<ChromiumBrowser> GetIdentifier()
        {
            return new ChromeBrowserIdentifier(TabId, CurrentPipeName);
        }
    }
}
