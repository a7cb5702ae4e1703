using Avalonia;
using Avalonia.ReactiveUI;

using CommandLine;

using EVVIVIO.Recorder.CommandLine;
using EVVIVIO.Recorder.Rpc;

using System.Text.Json;

namespace EVVIVIO.Recorder.Desktop;

internal static class Program
{
    /// <summary>
    /// <c>EVVIVIO.Recorder.Desktop [run] --options &lt;json&gt;</c>: the Studio starts the Recorder
    /// so, with standard input and output redirected for JSON-RPC; errors go to standard error.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        return Parser.Default.ParseArguments<RunOptions>(args).MapResult(options => Run(options, args), _ => 1);
    }

    private static int Run(RunOptions runOptions, string[] args)
    {
        try
        {
            App.Services = App.ConfigureServices(runOptions, new StandardStreamRpcStreamFactory());
        }
        catch (JsonException e)
        {
            Console.Error.WriteLine($"The options are not valid: {e.Message}");
            return 2;
        }

        return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseReactiveUI();
}
