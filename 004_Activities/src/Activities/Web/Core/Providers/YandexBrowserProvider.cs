using Web.Core;

namespace Activities.Web.Core;

/// <summary>
/// Picks and finds elements in Yandex Browser.
/// </summary>
public sealed class YandexBrowserProvider() : CoreBrowserProvider(BrowserType.Yandex);
