using System.Diagnostics;
using System.Runtime.InteropServices;
using Activities.Desktop.Linux.Core;
using Desktop.Core.Extensions;
using Desktop.Core.Mouse;
using Images.Core;
using Desktop.InputHooks;
using EVVIVIO.X11;
using Images.Core.Extensions;
using Splat;
using VisualProvider;

namespace Tests.DesktopLinux;

/// <summary>
/// A desktop session for the tests: Xvfb, a session bus (which starts the accessibility bus), a
/// window manager and GTK's widget factory, with the variables that a launcher of the suite sets.
/// </summary>
public sealed class DesktopSession : IAsyncLifetime
{
    public const string AppName = "gtk3-widget-factory";

    private readonly List<Process> _processes = new();

    public static readonly Dictionary<string, string> AccessibilityVariables = new()
    {
        ["GTK_MODULES"] = "gail:atk-bridge",
        ["OOO_FORCE_DESKTOP"] = "gnome",
        ["GNOME_ACCESSIBILITY"] = "1",
        ["QT_ACCESSIBILITY"] = "1",
        ["QT_LINUX_ACCESSIBILITY_ALWAYS_ON"] = "1",
        ["ACCESSIBILITY_ENABLED"] = "1",
    };

    public LinuxVisualProvider Provider { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var display = Enumerable.Range(90, 100).First(n => !File.Exists($"/tmp/.X{n}-lock"));
        Environment.SetEnvironmentVariable("DISPLAY", $":{display}");
        // Xlib reads the process's own environment, which the managed setter leaves as it is.
        setenv("DISPLAY", $":{display}", 1);
        foreach (var (name, value) in AccessibilityVariables)
        {
            Environment.SetEnvironmentVariable(name, value);
        }

        Start("Xvfb", $":{display} -screen 0 1024x768x24 -nolisten tcp");
        await WaitUntilAsync(() =>
        {
            try
            {
                XLib.XOpenDisplay().Dispose();
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        });
        var bus = Start("dbus-daemon", "--session --nofork --print-address=1", redirect: true);
        Environment.SetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS", (await bus.StandardOutput.ReadLineAsync())!.Trim());
        Start("matchbox-window-manager", "-use_titlebar no");
        Start(AppName, "");

        Locator.CurrentMutable.RegisterHookEventListener().RegisterXdo().RegisterMouseEmulator().RegisterVirtualScreen();
        Provider = new LinuxVisualProvider();
        await WaitUntilAsync(async () => (await RootAsync()) != null);
    }

    /// <summary>The widget factory's root in the provider's tree, once it is on the bus.</summary>
    public async Task<LinuxUIElement?> RootAsync()
        => (await Provider.GetVisualTreeRootsAsync()).OfType<LinuxUIElement>().FirstOrDefault(r => r.Name == AppName);

    public Task DisposeAsync()
    {
        // Xlib ends the process when the server of an open display goes away, so every display is closed first.
        Provider?.Dispose();
        (Locator.Current.GetService<IMouseEmulator>() as IDisposable)?.Dispose();
        (Locator.Current.GetService<IVirtualScreen>() as IDisposable)?.Dispose();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        foreach (var process in Enumerable.Reverse(_processes))
        {
            process.Kill(true);
            process.WaitForExit();
        }

        return Task.CompletedTask;
    }

    public static async Task WaitUntilAsync(Func<Task<bool>> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!await condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The desktop session did not come up.");
            }

            await Task.Delay(200);
        }
    }

    private static Task WaitUntilAsync(Func<bool> condition) => WaitUntilAsync(() => Task.FromResult(condition()));

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private Process Start(string program, string arguments, bool redirect = false)
    {
        var process = Process.Start(new ProcessStartInfo(program, arguments)
        {
            RedirectStandardOutput = redirect,
            RedirectStandardError = true,
            UseShellExecute = false
        })!;
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        _processes.Add(process);
        return process;
    }
}

// Alone, so that the timing of other tests does not suffer from the desktop session and the other way round.
[CollectionDefinition("Desktop session", DisableParallelization = true)]
public class DesktopSessionCollection : ICollectionFixture<DesktopSession>
{
}
