/*
 * Entry point that runs the Avalonia desktop UI when started without arguments and a console
 * installer otherwise. In console mode the arguments are parsed into run options, each requested
 * extension name is mapped to an extension type, and the matching providers install one after
 * another. Parse failures are printed and give exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.ReactiveUI;
using CommandLine;
using CommandLine.Text;
using EvvivioRpa.Helpers.Extensions;
using PluginInstaller.CommandLine;
using PluginInstaller.InstallableExtension;
using Splat;

namespace PluginInstaller;

internal static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // Any argument at all switches to console mode, so the window never opens.
        if (args.Length != 0)
        {
            return WorkAsConsole(args);
        }

        return BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();

    private static int WorkAsConsole(string[] args)
    {
        var result = new Parser().ParseArguments<RunOptions>(args);
        // Stays null on success, so the exit code reflects only argument and name parsing, not
        // whether any install succeeded.
        IEnumerable<Exception>? errors = null;
        result.WithParsed(
                options =>
                {
                    Locator.CurrentMutable.RegisterProcessFunctions();

                    IEnumerable<object> extensions;
                    try
                    {
                        // Case-insensitive parsing, so "foo" and "FOO" resolve alike; one unknown
                        // name aborts the whole run before anything installs.
                        extensions = options.AppRunMode.Select(
                            extensionName =>
                                Enum.Parse(
                                    typeof(InstallableExtension.ExtensionTypes), extensionName,
                                    true)).ToArray();
                    }
                    catch (Exception ex)
                    {
                        errors = new[] { ex };
                        return;
                    }

                    foreach (var extension in extensions)
                    {
                        // Blocking wait keeps installs sequential, in the order the names were
                        // given.
                        InstallExtension((InstallableExtension.ExtensionTypes)extension).Wait();
                    }
                }).WithNotParsed(
                failures =>{
                    var sentenceBuilder = SentenceBuilder.Create();
                    // Parser errors are turned into exceptions only to carry their text; the
                    // sequence is lazy and is formatted when printed below.
                    var messages = failures.Select(sentenceBuilder.FormatError).Select(messsage => new InvalidOperationException(messsage));


                    errors = messages;
                });

        if (errors is not null)
        {
            foreach (var ex in errors)
            {
                System.Console.WriteLine(ex.Message);
            }

            return 1;
        }
        else
        {
            return 0;
        }
    }

    private static async Task InstallExtension(InstallableExtension.ExtensionTypes type)
    {
        InstallableExtension.ExtensionProvider? extensionProvider = InstallableExtension.ExtensionProvider.GetProvider(type);

        // An unknown provider is reported but does not set an error exit code.
        if (extensionProvider is null)
        {
            System.Console.WriteLine($"{type} not supported");
            return;
        }

        InstallableExtension.InstallationResult result = await extensionProvider.TryInstallExtensionAsync().ConfigureAwait(false);

        // A failure is reported as an error even when it carries no message.
        if (!result.IsInstalled)
        {
            System.Console.WriteLine($"Error: {type} {result.Message}");
        }
        else
        {
            System.Console.WriteLine($"{type} is installed");
        }
    }
}
