/*
 * Launches and closes the Yandex browser on the Chromium base. Launching builds a command line
 * that ends with the message service's spinner page followed by a Base64 token holding the
 * caller's arguments and the service's instance id. ProcessName is the launch fallback and also
 * the process that CloseBrowser closes.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace Activities.Web.Core.CoreBrowsers
{
    public sealed class YandexCoreBrowser : ChromeCoreBrowser
    {
        private const string IncognitoArg = "--incognito";
        private const string BrowserNameConst = "Yandex";

        public override string BrowserName => BrowserNameConst;

        public override string ProcessName
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return "browser.exe";
                }
                else
                {
                    return "yandex-browser-stable";
                }
            }
        }

        public override Process RunCoreBrowser(string? launchArguments, string? incognitoArg)
        {
            // The token captures launchArguments exactly as passed in, before the incognito or
            // new-window flags below are added.
            string instanceIdJson = JsonSerializer.Serialize(new { launchArguments, instanceId = webHostMessageService.GetInstanceId() });
            string instanceId = Convert.ToBase64String(Encoding.UTF8.GetBytes(instanceIdJson));

            // Adds incognitoArg only when it is absent; with null launchArguments, += yields just
            // " --incognito". If --incognito is already present, the arguments stay as they are
            // and no --new-window is added.
            if (incognitoArg != null && (launchArguments == null || !launchArguments.Contains(incognitoArg)))
            {
                launchArguments += $" {incognitoArg}";
            }
            else if (launchArguments != null && launchArguments.Contains(IncognitoArg))
            {
                launchArguments = launchArguments != null ? launchArguments : "";
            }
            else
            {
                launchArguments += " --new-window";
            }
            launchArguments += $" {webHostMessageService.DefaultSpinner}#{instanceId}";
            // EVVIVIO_YANDEX_PATH overrides the executable; when that variable is unset,
            // ProcessName is started instead.
            var process = EvvivioRpa.Helpers.ProcessHelper.Start(Environment.GetEnvironmentVariable("EVVIVIO_YANDEX_PATH") ?? ProcessName, launchArguments);
            return process;
        }

        public override void CloseBrowser()
        {
            CloseCoreBrowser(ProcessName);
        }
    }
}
