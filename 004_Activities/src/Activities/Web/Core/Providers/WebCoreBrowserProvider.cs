using EvvivioRpa.Helpers.Pipes.Services;
using Splat;
using Web.Core;

namespace Activities.Web.Core;

/// <summary>
/// Picks and finds elements in another browser that runs the suite's extension, such as Edge or
/// an Electron application: the one connected to the robot.
/// </summary>
public sealed class WebCoreBrowserProvider() : CoreBrowserProvider(BrowserType.Chrome)
{
    /// <summary>
    /// Whether a browser is connected while none of Chrome, Firefox and Yandex Browser runs,
    /// which their own providers pick in.
    /// </summary>
    public override bool IsAvailable
        => Locator.Current.GetService<IWebHostMessageService>() is WebHostMessageSocketService { IsConnected: true }
           && !new ChromeBrowserProvider().IsAvailable
           && !new FirefoxBrowserProvider().IsAvailable
           && !new YandexBrowserProvider().IsAvailable;
}
