using Web.Core;

namespace Activities.Web.Core;

/// <summary>
/// Picks and finds elements in Chrome (Chromium on Linux).
/// </summary>
public sealed class ChromeBrowserProvider() : CoreBrowserProvider(BrowserType.Chrome);
