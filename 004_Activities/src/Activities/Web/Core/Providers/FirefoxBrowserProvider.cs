using Web.Core;

namespace Activities.Web.Core;

/// <summary>
/// Picks and finds elements in Firefox.
/// </summary>
public sealed class FirefoxBrowserProvider() : CoreBrowserProvider(BrowserType.Firefox);
