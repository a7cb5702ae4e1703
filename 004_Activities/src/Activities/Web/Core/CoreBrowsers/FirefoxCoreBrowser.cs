/*
 * Launches Firefox for the core browser. It packs the launch arguments and the message service's
 * instance id into Base64-encoded JSON, adds a new-window or private-window switch, and starts the
 * process from the EVVIVIO_FIREFOX_PATH variable or from the process name.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using EvvivioRpa.Helpers;

namespace Activities.Web.Core.CoreBrowsers;

public sealed class FirefoxCoreBrowser(): ChromeCoreBrowser()
{
    private const string BrowserNameConst = "Firefox";
    private const string IncognitoArgFirefox = "-private-window";

    public override string BrowserName => BrowserNameConst;

    public override string ProcessName => OperatingSystem.IsWindows() ? "firefox.exe" : "firefox";

    public override Process RunCoreBrowser(string launchArguments, string incognitoArg)
    {
        var args = new { LaunchArguments = launchArguments, ActiveWindow = webHostMessageService.GetInstanceId() };
        var argsJson = JsonSerializer.Serialize(args);
        var bytes = Encoding.UTF8.GetBytes(argsJson);
        var chromeArg = Convert.ToBase64String(bytes);

        // The incognito switch is appended only when launch arguments are absent or do not already
        // contain it.
        if (incognitoArg != null &&
            (launchArguments == null || !launchArguments.Contains(incognitoArg)))
        {
            launchArguments = $"{launchArguments} {incognitoArg}";
        }
        else if (launchArguments != null && launchArguments.Contains(IncognitoArgFirefox))
        {
            // Launch arguments that already hold the Firefox private switch are kept as they are,
            // with no -new-window added.
            launchArguments = (launchArguments + "") ?? "";
        }
        else
        {
            // With no incognito switch, -new-window is appended; null arguments become "
            // -new-window".
            launchArguments += " -new-window";
        }

        // The final argument is the launch arguments, then the service's DefaultSpinner value, a
        // "#", then the Base64 block.
        chromeArg = $"{launchArguments} {webHostMessageService.DefaultSpinner}#{chromeArg}";

        return ProcessHelper.Start(Environment.GetEnvironmentVariable("EVVIVIO_FIREFOX_PATH") ?? ProcessName, chromeArg);
    }

    public override void CloseBrowser()
    {
        CloseCoreBrowser(ProcessName);
    }
}
