using System.Collections.Concurrent;
using Activities.Web.Core.EventCatcher;

namespace Web.Core.Browsers.Chromium;

/// <summary>
/// Catches the user's clicks and keys in the browsers for the recorder: one
/// <see cref="CoreBrowserElementSelector"/> per kind of browser, whose events are raised here.
/// </summary>
public static class ChromiumEventCatcher
{
    private static readonly ConcurrentDictionary<BrowserType, CoreBrowserElementSelector> Selectors = new();

    /// <summary>Whether the left Ctrl key is held; the extension is told with each poll.</summary>
    public static bool LCtrlPressed { get; set; }

    /// <summary>Raised for each click or key caught; the sender is null.</summary>
    public static event EventHandler<CatchEventArgs>? OnEventCatch;

    /// <summary>
    /// Starts catching in the browsers of <paramref name="browserType"/>, in place of a catcher
    /// already started for them, until <see cref="Stop"/> or <paramref name="cancellationToken"/>.
    /// </summary>
    public static void Start(bool calledFromRecorder, BrowserType browserType, CancellationToken cancellationToken)
    {
        Stop(browserType);

        var selector = new CoreBrowserElementSelector();
        selector.Start(calledFromRecorder, browserType);
        Selectors[browserType] = selector;

        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var caught in selector.Events.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                {
                    OnEventCatch?.Invoke(null, caught);
                }
            }
            catch (Exception)
            {
                // Cancelled, or the browser's link failed: the catcher ends either way.
            }
            finally
            {
                if (Selectors.TryRemove(new KeyValuePair<BrowserType, CoreBrowserElementSelector>(browserType, selector)))
                {
                    selector.Stop();
                    selector.Dispose();
                }
            }
        }, CancellationToken.None);
    }

    public static void Stop(BrowserType browserType)
    {
        if (Selectors.TryRemove(browserType, out var selector))
        {
            selector.Stop();
            selector.Dispose();
        }
    }
}
