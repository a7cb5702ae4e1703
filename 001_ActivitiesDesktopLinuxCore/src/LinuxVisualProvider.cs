/*
 * Finds and reads UI elements of Linux desktop applications through the AT-SPI accessibility tree
 * over D-Bus, using X11 to match applications to their windows. One accessibility bus connection
 * is created lazily and shared by every instance; creating it first verifies the required
 * environment variables and turns the accessibility and screen reader flags on. An XPath's first
 * step names the application, which is looked up by name among the registry's children, and the
 * rest is evaluated by a navigator over that application's tree. Interactive selection follows the
 * pointer through input hooks, resolves the window and application under it, hit-tests for the
 * element, and raises highlight events until the pick ends. Results are returned as data holding
 * the element's XPath and a base64 screenshot of its rectangle.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using Activities.Desktop.Core;
using Activities.Desktop.Linux.Core.Exceptions;
using Activities.Desktop.Linux.Core.Properties;
using Desktop.Core.Input;
using Images.Core;
using BR.Enums;
using BR.Recorder;
using BR.XPath;
using Microsoft.Extensions.Logging;
using EVVIVIO.X11;
using Evvivio.Common.Extensions;
using EVVIVIO.X11.SafeHandles;
using Splat;
using Tmds.DBus.Protocol;
using VisualProvider;
using XdoLib;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Activities.Desktop.Linux.Core;

/// <summary>
/// Serves element picking, XPath lookup and tree roots from AT-SPI, with X11 windows tying
/// accessibility applications to what is on screen.
/// </summary>
[SupportedOSPlatform("linux")]
public class LinuxVisualProvider : IVisualProviderXPath, IVisualProvider, IVisualTreeProvider, IVisualProviderScraper,
    IDisposable, IVisualProviderHighlightEvents
{
    /// <summary>
    /// Path returned where no object exists; compared against child and hit-test results to stop
    /// descending.
    /// </summary>
    private const string NullObjectPath = "/org/a11y/atspi/null";
    /// <summary>
    /// Registry root whose children are the registered applications, each a bus name and the object
    /// path of its root accessible.
    /// </summary>
    private const string RootObjectPath = "/org/a11y/atspi/accessible/root";

    /// <summary>
    /// Linux GTK applications need special variable.
    /// </summary>
    private static readonly Dictionary<string, string> _variables = new()
    {
        { "GTK_MODULES", "gail:atk-bridge" },
        { "OOO_FORCE_DESKTOP", "gnome" },
        { "GNOME_ACCESSIBILITY", "1" },
        { "QT_ACCESSIBILITY", "1" },
        { "QT_LINUX_ACCESSIBILITY_ALWAYS_ON", "1" },
        { "ACCESSIBILITY_ENABLED", "1" },
    };

    /// <summary>
    /// Shared by all instances and created on first await; because the factory is async, a failure
    /// such as a missing variable is kept in the cached faulted task, so every later await sees the
    /// same exception.
    /// </summary>
    private static readonly Lazy<Task<Connection>> _connection = new(GetConnectionAsync);
    /// <summary>
    /// Source of the keyboard and mouse streams that drive SelectElementAsync.
    /// </summary>
    private readonly IHookEventListener _hookEventListener;
    /// <summary>
    /// Captures the element's screen rectangle for the screenshot in GetVisualElementDataAsync.
    /// </summary>
    private readonly IVirtualScreen _screen;

    /// <summary>
    /// Optional, so every log call is null-conditional.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Xdo object.
    /// </summary>
    private readonly Lazy<IXdo> _xdoLazy;

    /// <summary>
    /// X display opened on first use; GetWindow and the selection pipeline read it, and Dispose
    /// closes it only if it was opened.
    /// </summary>
    public readonly Lazy<SafeDisplayHandle> display = new(() => XLib.XOpenDisplay(null));

    /// <summary>
    /// Resolved once when the type initializes, so the registration must exist before the class is
    /// first touched.
    /// </summary>
    private static readonly IXdoFactory _xdoFactory = Locator.Current.GetRequiredService<IXdoFactory>();

    /// <summary>
    /// Takes the input hooks, the screen grabber and the xdo factory registered in Splat; the
    /// logger is optional.
    /// </summary>
    public LinuxVisualProvider()
    {
        _hookEventListener = Locator.Current.GetRequiredService<IHookEventListener>();
        _screen = Locator.Current.GetRequiredService<IVirtualScreen>();
        _logger = Locator.Current.GetService<ILogger<LinuxVisualProvider>>();
        // The xdo instance is built from the factory only when Value is first read.
        _xdoLazy = new Lazy<IXdo>(() => _xdoFactory.Create());
    }

    public bool IgnoreSelection { get; set; }

    /// <summary>
    /// Raised once per newly resolved element during a pick, always right after HighlightStopped so
    /// the previous highlight can be cleared.
    /// </summary>
    public event EventHandler<IVisualElement> ElementHighlighted;
    public event EventHandler HighlightStopped;

    public void Dispose()
    {
        // The xdo instance and the display are only disposed when they were created. Touching Value
        // here would create them just to dispose them.
        if (_xdoLazy.IsValueCreated)
            _xdoLazy.Value.Dispose();
        if (display.IsValueCreated)
            display.Value.Dispose();
    }

    [Obsolete("This method is provided for compatibility reasons. Use 'IVisualProviderScraper.SelectStructElementAsync' method instead.")]
    public Task<IEnumerable<XPathSettings>> SelectStructElementAsync(
        ElementSelectorOptions options,
        CancellationToken cancellationToken = default)
        => throw new NotSupportedException();

    /// <summary>
    /// Returns null not only when parsing fails but whenever the parser reports a non-blank
    /// message; otherwise attaches the screenshot to the parsed settings.
    /// </summary>
    public XPathSettings ConvertElementDataToXPath(VisualElementData data)
    {
        var result = XPathSettings.TryParse(data.XPath, out var message);
        if (result is null || !string.IsNullOrWhiteSpace(message)) return null;

        result.SetScreenShotBase64(data.ScreenShotBase64);
        return result;
    }

    /// <summary>
    /// Accepts only LinuxUIElement and blocks the caller until the XPath and screenshot are ready.
    /// </summary>
    public VisualElementData GetVisualElementData(IVisualElementXPath visualElement)
    {
        if (visualElement is not LinuxUIElement element)
            throw new InvalidOperationException();

        return GetVisualElementDataAsync(element).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Builds an application for every registry child concurrently, drops those that came back
    /// null, and returns each one's root element.
    /// </summary>
    public async Task<IReadOnlyList<IVisualElement>> GetVisualTreeRootsAsync(
        CancellationToken cancellationToken = default)
    {
        var apps = await ((await GetAllApplicationPathsAsync().ConfigureAwait(false))
                .Select(w => CreateApplicationForPathAsync(w)))
            .WhenAll().OffBusThread().ConfigureAwait(false);

        return apps
            .Where(app => app is not null)
            .Select(app => app.CreateUiElement(app.RootPath))
            .Cast<IVisualElement>()
            .ToList();
    }

    /// <summary>
    /// Scans X client windows in stacking order, excluding those NotStudioOrShell filters out, and
    /// takes the first whose PID matches or whose WM class equals name; a pid of 0 disables the PID
    /// test and a null name disables the class test, and default is returned when nothing matches.
    /// </summary>
    private Window GetWindow(uint pid, string name = null) =>
        XLib.XDefaultRootWindow(display.Value).GetClientListStacking(display.Value)
            .NotStudioOrShell(display.Value)
            .FirstOrDefault(w => (pid != 0 && w.GetPid(display.Value) == pid) ||
                                 (name is not null && w.GetWmClass(display.Value) == name));

    public async Task<VisualElementData> SelectElementAsync(
        ElementSelectorOptions options,
        CancellationToken cancellationToken = default)
    {
        _logger?.ElementSelectionStarted();

        // How long to wait for any user input before the pick gives up
        var checkKeyPressTime = TimeSpan.FromSeconds(3);

        // Hook into keyboard and mouse events to detect any user input
        var userInputObservable = Observable.Merge(
            _hookEventListener.KeyboardKeyDown.Select(_ => 0L),
            _hookEventListener.KeyboardKeyUp.Select(_ => 0L),
            _hookEventListener.MouseDown.Select(_ => 0L),
            _hookEventListener.MouseMove.Select(_ => 0L)).Publish().RefCount();

        // Fires when that time passes with no key, click or mouse move; it ends the pick
        var userInputsFinished = Observable.Timer(checkKeyPressTime)
            .TakeUntil(userInputObservable);

        // Emits true when left Ctrl goes down and false when it comes up, starting from false.
        // Replay(1) lets the window boundaries below see the current state at once.
        var isCtrlPressedObservable = Observable.Merge(
                _hookEventListener.KeyboardKeyDown.OfType<IKeyboardEventV2>().Where(x => x.KeySym == 0xffe3).Select(_ => true),
                _hookEventListener.KeyboardKeyUp.OfType<IKeyboardEventV2>().Where(x => x.KeySym == 0xffe3).Select(_ => false))
            .StartWith(false).Replay(1).RefCount();

        // Set from the Do callback of the Esc/click stream; TakeUntil stops at its first value, so
        // after the await it holds whether the pick ended with Esc (true) or a click (false).
        var skipGettingTheElement = false;

        // Esc and left clicks only count while Ctrl is up, so holding Ctrl pauses the pick: each
        // window opens when Ctrl is released (and at the start, from the replayed false) and closes
        // when Ctrl goes down, and Switch keeps only the current window. Esc yields true, which
        // later skips returning the element. A click yields false, which keeps it.
        var escapeOrLeftClickObservable = Observable.Merge(
                // pressed escape
                _hookEventListener.KeyboardKeyDown.OfType<IKeyboardEventV2>().Where(x => x.KeySym == 0xff1b)
                    .Select(_ => true),
                // left mouse button down
                _hookEventListener.MouseDown.Where(x => x.ClickType == MouseClickType.LeftClick).Select(_ => false))
            .Window(isCtrlPressedObservable.Where(isCtrlPressed => !isCtrlPressed),
                _ => isCtrlPressedObservable.Where(isCtrlPressed => isCtrlPressed)).Switch()
            .Do(isEsc => { skipGettingTheElement = isEsc; });


        // Root window used on every sample to list client windows and clip their geometry.
        var root = XLib.XDefaultRootWindow(display.Value);

        // The idle timer only fires if no input arrives in the first three seconds; any earlier
        // input completes it silently, and then only Esc or a left click ends the pick. Moves are
        // sampled every 50 ms, repeats of a location dropped, and the top foreground window
        // containing the point is resolved; Switch unsubscribes the previous lookup, cancelling
        // its token, whenever a newer point arrives. ToTask yields the last element highlighted,
        // and DefaultIfEmpty makes it null when none was.
        var linuxUIElement = await _hookEventListener
            .MouseMove
            .TakeUntil(userInputsFinished)
            .Sample(TimeSpan.FromMilliseconds(50))
            .Select(e => e.Location)
            .DistinctUntilChanged()
            .Select(e => (e, w: root
                .GetClientListStacking(display.Value).InForeground(display.Value)
                .NotStudioOrShell(display.Value).FirstOrDefault(w => w.GetVisibleGeometry(display.Value, root).Contains(e.X, e.Y))))
            .Where(x => x.w != default)
            .Select(
                x =>
                    Observable.FromAsync<LinuxUIElement>(
                        async token =>
                        {
                            var pid = x.w.GetPid(display.Value);
                            // PID matching is tried first; if no registry application owns that
                            // PID, the application whose accessible name equals the window's WM
                            // class is used.
                            var appPath = await GetAppByPidAsync(pid).ConfigureAwait(false) ??
                                          await GetAppPathByNameAsync(
                                                  x.w.GetWmClass(display.Value))
                                              .ConfigureAwait(false);

                            if (appPath is null)
                                return null;

                            // A newer pointer sample has replaced this lookup, so the application
                            // is not built.
                            token.ThrowIfCancellationRequested();

                            var app = await LinuxApplication.CreateAsync(
                                appPath.Value,
                                pid,
                                x.w,
                                await _connection.Value.ConfigureAwait(false)).ConfigureAwait(false);

                            if (app is null) return null;

                            // GTK4 trees are searched by walking rectangles, all other toolkits by
                            // the native hit test.
                            var linuxUIElement = app.Toolkit != ToolkitType.Gtk4
                                ? await NativeGetElementAtPoint(app, x.e).OffBusThread().ConfigureAwait(false)
                                : await StartRecursiveSearchAsync(app, x.e, token).OffBusThread().ConfigureAwait(false);

                            return linuxUIElement;
                        }))
            .Switch()
            .Where(element => element is not null)
            .DistinctUntilChanged()
            .Do(_ => { HighlightStopped?.Invoke(this, EventArgs.Empty); })
            .Do(element => { ElementHighlighted?.Invoke(this, element); })
            // end the pick at the first Esc or left click made while Ctrl is up
            .TakeUntil(escapeOrLeftClickObservable)
            .DefaultIfEmpty()
            .ToTask(cancellationToken)
            .OffBusThread().ConfigureAwait(false);

        // Clears any highlight whichever way the pick ended.
        HighlightStopped?.Invoke(this, EventArgs.Empty);

        if (skipGettingTheElement)
        {
            _logger?.UserSelectionFinished();
            return null;
        }

        // A pick that never hit an element returns null rather than data.
        return linuxUIElement is not null
            ? await GetVisualElementDataAsync(linuxUIElement).OffBusThread().ConfigureAwait(false)
            : null;
    }

    /// <summary>
    /// Returns null when the named application is not registered, cannot be created, or the rest of
    /// the path matches no node backed by an IAccessible.
    /// </summary>
    public async Task<IVisualElement> GetElementByXPathAsync(
        string xpath,
        CancellationToken cancellationToken = default)
    {
        var (xpathWithoutApp, appName) = GetAppName(xpath);

        var appPath = await GetAppPathByNameAsync(appName).ConfigureAwait(false);

        if (appPath is null) return null;

        var app = await CreateApplicationForPathAsync(appPath.Value, appName).ConfigureAwait(false);

        if (app is null) return null;

        var navigator = new DbusXpathNavigator(app);
        var item = await navigator.SelectSingleNodeAsync(xpathWithoutApp).OffBusThread().ConfigureAwait(false);

        return item?.UnderlyingObject is IAccessible accessible
            ? app.CreateUiElement(accessible.Path)
            : null;
    }

    public async Task<IReadOnlyCollection<IVisualElement>> GetElementsByXPathAsync(
        string xpath,
        CancellationToken cancellationToken = default)
    {
        // Awaiting the connection first surfaces environment or bus failures before any lookup.
        var connection = await _connection.Value.ConfigureAwait(false);

        var (xpathWithoutApp, appName) = GetAppName(xpath);

        var appPath = await GetAppPathByNameAsync(appName).ConfigureAwait(false);
        // An unknown application name yields an empty collection, not null.
        return appPath is null
            ? Array.Empty<IVisualElement>()
            : await GetElementsFromPathAsync(xpathWithoutApp, appPath.Value, connection).OffBusThread().ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the XPath from the element's position in the accessibility tree, then screenshots its
    /// rectangle and stores the image as base64.
    /// </summary>
    private async Task<VisualElementData> GetVisualElementDataAsync(LinuxUIElement element)
    {
        var xpath = await AccessibleXpathBuilder.GetXPathToElementAsync(element).ConfigureAwait(false);

        var screenshot = _screen.GetScreenshot(await element.GetRectangleAsync().ConfigureAwait(false));
        using var ms = new MemoryStream();
        screenshot.Save(ms);

        var data = new VisualElementData(xpath)
        {
            ScreenShotBase64 = Convert.ToBase64String(ms.ToArray()),
        };

        return data;
    }

    /// <summary>
    /// Gets the element at point using engine native method.
    /// This method is faster than <see cref="StartRecursiveSearchAsync"/>.
    /// This method works with all third-party applications, but on some of them (e.g. GTK4) does not produce
    /// correct element tree nodes.
    /// </summary>
    private async Task<LinuxUIElement> NativeGetElementAtPoint(LinuxApplication app, Point point)
    {
        // Any DBusException while descending, such as an object without the Component interface or
        // a vanished application, makes the result null.
        try
        {
            // First child is a window
            var firstWindow = await app.RootAccessible.GetChildAtIndexAsync(0).ConfigureAwait(false);

            // Application has no window child, so there is nothing to hit-test.
            if (firstWindow.Item2 == NullObjectPath)
                return null;

            ObjectPath currentPath = firstWindow.Item2;

            // Go deeper in the hierarchy.
            // Breaks when null path is found or if accessible doesn't implement Component interface
            while (true)
            {
                // Each round asks the current object for its child under the point and steps into
                // it, so the loop ends at the deepest object that reports nothing beneath the
                // point.
                var child = await app.RootAccessible.Service.CreateComponent(currentPath).GetAccessibleAtPointAsync(
                        point.X, point.Y, 0)
                    .ConfigureAwait(false);
                if (child.Item2 == NullObjectPath)
                    break;

                currentPath = child.Item2;
            }

            return app.CreateUiElement(currentPath);
        }
        catch (DBusException)
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the element at point by going through the accessibility tree.
    /// </summary>
    private async Task<LinuxUIElement> StartRecursiveSearchAsync(
        LinuxApplication app,
        Point screenPoint,
        CancellationToken cancellationToken)
    {
        // Starts from the first window of the application, as the native search does.
        var firstWindow = await app.RootAccessible.GetChildAtIndexAsync(0).ConfigureAwait(false);

        var root = app.CreateUiElement(firstWindow.Item2);
        return (await RecursiveSearchAsync(root, screenPoint, 0, cancellationToken).ConfigureAwait(false)).Item1;
    }

    /// <summary>
    /// Returns the deepest element whose rectangle contains the point with its depth, or (null, -1)
    /// when this element misses it, which prunes its whole subtree. Ties keep the earlier child
    /// because of the strict comparison: with window 0 holding children A and B, both hit at depth
    /// 1, and A's child hit at depth 2, the result is A's child; if A and B are both hit leaves, A
    /// wins.
    /// </summary>
    private async Task<(LinuxUIElement, int)> RecursiveSearchAsync(LinuxUIElement element, Point point, int depth,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var rect = await element.GetRectangleAsync().ConfigureAwait(false);

        if (!rect.Contains(point))
        {
            return (null, -1);
        }

        var deepestChild = (element, depth);

        var children = await element.GetChildrenAsync().ConfigureAwait(false);
        foreach (var childResult in children)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var (child, childDepth) = await RecursiveSearchAsync(childResult, point, depth + 1, cancellationToken)
                .ConfigureAwait(false);
            if (child is not null && childDepth > deepestChild.depth)
            {
                deepestChild = (child, childDepth);
            }
        }

        return deepestChild;
    }


    /// <summary>
    /// The PID comes from the bus name and the window from that PID or appName; the result can be
    /// null.
    /// </summary>
    private async Task<LinuxApplication> CreateApplicationForPathAsync((string, ObjectPath) appPath,
        string appName = null)
    {
        var pid = await GetPidForBusNameAsync(appPath.Item1).ConfigureAwait(false);

        return await LinuxApplication.CreateAsync(appPath, pid, GetWindow(pid, appName),
            await _connection.Value.ConfigureAwait(false)).ConfigureAwait(false);
    }

    /// <summary>
    /// Queries each registry application's owning PID in turn and returns the first equal to pid,
    /// or null.
    /// </summary>
    private async Task<(string busName, ObjectPath path)?> GetAppByPidAsync(uint? pid)
    {
        var appPaths = await GetAllApplicationPathsAsync().ConfigureAwait(false);
        foreach (var path in appPaths)
        {
            var appPid = await GetPidForBusNameAsync(path.Item1).ConfigureAwait(false);

            if (appPid == pid)
                return path;
        }

        return null;
    }

    /// <summary>
    /// A new registry proxy is made per call, so each call re-reads the current application list.
    /// </summary>
    private async Task<IEnumerable<(string busName, ObjectPath path)>> GetAllApplicationPathsAsync()
    {
        var dbusService = new AccessibilityBusConnection(await _connection.Value.ConfigureAwait(false),
            "org.a11y.atspi.Registry");

        return await dbusService.CreateAccessible(RootObjectPath).GetChildrenAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Compares each application's accessible name with appName using exact, case-sensitive
    /// equality, one D-Bus name query per application, returning the first match or null.
    /// </summary>
    private async Task<(string busName, ObjectPath path)?> GetAppPathByNameAsync(string appName)
    {
        var connection = await _connection.Value.ConfigureAwait(false);

        var appPaths = await GetAllApplicationPathsAsync().ConfigureAwait(false);
        foreach (var appPath in appPaths)
        {
            if (await GetAppByPath(appPath, connection).GetNameAsync().ConfigureAwait(false) == appName)
                return appPath;
        }

        return null;
    }

    private async Task<List<LinuxUIElement>> GetElementsFromPathAsync(
        string xpath, (string busName, ObjectPath path) appPath, Connection connection)
    {
        List<LinuxUIElement> result = new();

        // PID and name feed GetWindow, so the element's application is paired with its X window.
        var pid = await GetPidForBusNameAsync(appPath.busName).ConfigureAwait(false);

        var appName = await GetAppByPath(appPath, connection).GetNameAsync().ConfigureAwait(false);

        var window = GetWindow(pid, appName);
        // The XPath below is walked with the navigator's blocking calls, so it goes on off the bus
        // thread, where they would wait for ever.
        var app = await LinuxApplication.CreateAsync(appPath, pid, window, connection).OffBusThread().ConfigureAwait(false);

        // An application that fails to build yields an empty list.
        if (app is null)
        {
            return new List<LinuxUIElement>();
        }

        var navigator = new DbusXpathNavigator(app);
        // Only nodes backed by an IAccessible become elements; other node kinds the navigator
        // returns are skipped.
        foreach (XPathNavigator nav in await navigator.SelectAsync(xpath).ConfigureAwait(false))
        {
            if (nav.UnderlyingObject is IAccessible accessible)
            {
                result.Add(app.CreateUiElement(accessible.Path));
            }
        }

        return result;
    }

    /// <summary>
    /// Proxies the application's root accessible on its own bus name.
    /// </summary>
    private static IAccessible GetAppByPath(
        (string busName, ObjectPath path) path,
        Connection connection)
    {
        var dbusService = new AccessibilityBusConnection(
            connection,
            path.busName);

        return dbusService.CreateAccessible(path.path);
    }

    /// <summary>
    /// Throws for missing variables before touching the bus; then, through org.a11y.Bus on the
    /// session bus, enables accessibility and the screen reader flag if they are off, reads the
    /// accessibility bus address and opens a connection to it.
    /// </summary>
    private static async Task<Connection> GetConnectionAsync()
    {
        CheckEnvironmentVariables();

        var dbus = new SessionDbus(Connection.Session, "org.a11y.Bus");
        var bus = dbus.CreateBus("/org/a11y/bus");
        var status = dbus.CreateStatus("/org/a11y/bus");

        if (!await status.GetIsEnabledAsync().ConfigureAwait(false))
            await status.SetIsEnabledAsync(true).ConfigureAwait(false);

        if (!await status.GetScreenReaderEnabledAsync().ConfigureAwait(false))
            await status.SetScreenReaderEnabledAsync(true).ConfigureAwait(false);

        var address = await bus.GetAddressAsync().ConfigureAwait(false);
        var connection = new Connection(address);
        await connection.ConnectAsync().ConfigureAwait(false);
        return connection;
    }

    /// <summary>
    /// Each required variable must be set and contain its value case-insensitively, so
    /// GTK_MODULES="gail:atk-bridge:extra" passes; if QT_ACCESSIBILITY is unset and
    /// GNOME_ACCESSIBILITY is "0", the exception lists "QT_ACCESSIBILITY=1" and
    /// "GNOME_ACCESSIBILITY=1".
    /// </summary>
    private static void CheckEnvironmentVariables()
    {
        var allEnvironmentVariables = Environment.GetEnvironmentVariables();

        var invalidVariables = _variables
            .Where(
                x =>
                {
                    // The environment Hashtable returns null for an absent key, which counts as
                    // invalid.
                    var value = allEnvironmentVariables[x.Key] as string;
                    return value is null ||
                           !value.Contains(x.Value, StringComparison.OrdinalIgnoreCase);
                })
            .Select(x => x.Key + "=" + x.Value)
            .ToList();

        if (invalidVariables.Any())
            throw new EnvironmentNotConfiguredException(Resources.Exception_RequiredEnvNotSet,
                invalidVariables);
    }

    /// <summary>
    /// Determines application which element resides as well as xpath without app.
    /// </summary>
    private static (string xpathToElement, string appName) GetAppName(string xpath)
    {
        // remove / from the beginning
        xpath = xpath[1..];

        // get xpath without app
        var firstSlashIndex = xpath.IndexOf('/');

        // For "/window[@Name='Calc']/button[@Name='OK']", the leading slash is gone and this keeps
        // "/button[@Name='OK']".
        var xpathWithoutApp = xpath[firstSlashIndex..];

        // get app name, from "@Name = 'x'", "@Name='x'" or "@Name = \"x's\""
        var appName = Regex.Split(xpath[..firstSlashIndex], @"Name\s*=\s*(?=['""])")[1];

        // From the same example the split gives "'Calc']"; the first character is the opening
        // quote and its next occurrence, index 5, closes the name, so the next line yields "Calc".
        var closingQuoteIndex = appName.IndexOf(appName[0], 1);

        appName = appName[1..closingQuoteIndex];

        return (xpathWithoutApp, appName);
    }

    /// <summary>
    /// Converts busname like ":1" to actual PID.
    /// </summary>
    private async Task<uint> GetPidForBusNameAsync(string busName)
    {
        // Only unique connection names start with ':'; anything else cannot be asked for a PID and
        // yields 0.
        if (string.IsNullOrEmpty(busName) ||
            busName.StartsWith(':') == false)
        {
            return 0;
        }

        try
        {
            var dBusService = new DBusService(
                await _connection.Value.ConfigureAwait(false),
                "org.freedesktop.DBus");

            // Asks the bus daemon for the process ID owning the connection; any failure below also
            // yields 0, so 0 means the PID is unknown.
            return await dBusService.CreateDBus("/org/freedesktop/DBus").GetConnectionUnixProcessIdAsync(busName)
                .ConfigureAwait(false);
        }
        catch
        {
            return 0;
        }
    }
}
