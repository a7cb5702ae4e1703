using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// Идентификатор Yandex браузера
/// </summary>
[PublicAPI]
[DataContract]
public sealed class YandexBrowserIdentifier(int tabId, string pipeName) : ChromiumBrowserIdentifier(tabId, pipeName)
{
    /// <inheritdoc />
    public override ChromiumBrowser ToObject() => new YandexBrowser(TabId, PipeName);
}
