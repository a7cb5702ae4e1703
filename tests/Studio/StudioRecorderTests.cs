/*
 * Covers the toolbar's web recorder. StartWebRecorder launches the program named by
 * LocalRecorderApp.ProgramVariable, exchanges data with it over standard input and output, and
 * turns the web actions it returns into steps of the active script. The main test points that
 * variable at a bash script. The script saves the options argument it receives and relays its
 * standard streams to a TCP listener, so the Recorder's window and services run in this test
 * process. The browser comes from CoreBrowserFixture, and lines appended to the fixture's events
 * file play the user's clicks and typing. The other tests cover a missing program and the
 * action-to-step converter on its own.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using Activities.Web;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using BR.Logic;
using BR.Logic.Savers;
using BR.Recorder;
using BR.XPath;
using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.CommandLine;
using EVVIVIO.Recorder.Desktop.Views.Recorder;
using EVVIVIO.Recorder.Rpc;
using Microsoft.Extensions.DependencyInjection;
using Splat;
using Studio.Interactions;
using Studio.RecorderIntegration;
using Studio.Settings;
using Studio.ViewModels;
using Studio.ViewModels.ProjectScreen;
using Tests.Web;
using Web.Core;
using static Tests.Recorder.RecorderHost;
using RecorderApp = EVVIVIO.Recorder.Desktop.App;

namespace Tests.Studio;

/// <summary>The toolbar's web recorder: what the Recorder records in the browser becomes steps of the active script.</summary>
[Collection("CoreBrowser")]
public class StudioRecorderTests(CoreBrowserFixture fixture)
{
    [AvaloniaFact]
    public async Task The_web_recorder_puts_the_recorded_click_and_typing_after_the_selected_step()
    {
        // The stand-in browser links only to the process that launched it, so the Recorder's start-up runs here (as in
        // tests/Recorder), and the program that the Studio starts relays its standard input and output to it.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the system choose a free port, which is then read from LocalEndpoint for the
        // script.
        listener.Start();
        var folder = Directory.CreateTempSubdirectory("studio-recorder-").FullName;
        var optionsFile = Path.Combine(folder, "options.json");
        var program = Path.Combine(folder, "recorder");
        // The script writes its second argument to the options file and opens descriptor 3 as a
        // bash /dev/tcp connection to the listener, with descriptor 4 copying standard input. It
        // copies input to the socket in the background and the socket to standard output in the
        // foreground. When the socket closes, it kills the background copy.
        File.WriteAllText(program, $"""
            #!/bin/bash
            printf '%s' "$2" > '{optionsFile}'
            exec 3<>/dev/tcp/127.0.0.1/{((IPEndPoint)listener.LocalEndpoint).Port} 4<&0
            cat <&4 >&3 &
            cat <&3
            kill $!
            """);
        // The launch needs the execute bit, set here with Unix file modes.
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable(LocalRecorderApp.ProgramVariable, program);
        var (screen, document) = await OpenScriptAsync(folder);
        // Selecting the first step is what places the recorded steps right after it.
        document.EditableSteps.Add(document.Script.Logic.Childs[0]);
        await fixture.LaunchAsync();
        AddRecorderStyles();

        // The recording task is started but not awaited yet, because it completes only after the
        // Recorder window finishes.
        var recording = screen.StartWebRecorder.Execute().ToTask();
        // The script writes the options file before it connects, so the file can be read once the
        // connection is accepted. The 20-second limit makes a launch that never connects fail
        // instead of hang.
        using (var relay = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(20)))
        using (var services = RecorderApp.ConfigureServices(new RunOptions { ApplicationOptions = File.ReadAllText(optionsFile) }, new StreamFactory(relay.GetStream())))
        {
            var window = (RecorderWindow)RecorderApp.CreateMainWindow(services);
            window.Show();
            // The button's content switches between "Start" and "Pause" to show whether recording
            // is running, so each wait confirms that the toggle took effect.
            await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Start"));
            window.startStopButton.Command!.Execute(null);
            await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Pause"));
            await UserAsync("click //button");
            // A typing event is the word "type", a tab, the XPath, another tab and the text.
            await UserAsync("type\t//input\thello \"robot\"");
            await WaitUntilAsync(() => window.ViewModel!.RecordedActions.Count == 2);
            window.startStopButton.Command!.Execute(null);
            await WaitUntilAsync(() => Equals(window.startStopButton.Content, "Start"));
            // Completing closes the Recorder window, which ends its side of the exchange.
            window.completeButton.Command!.Execute(null);
            await WaitUntilAsync(() => !window.IsVisible);
        }

        await recording.WaitAsync(TimeSpan.FromSeconds(20));
        // Clearing the variable keeps later tests from launching this script.
        Environment.SetEnvironmentVariable(LocalRecorderApp.ProgramVariable, null);
        var steps = document.Script.Logic.Childs;
        // The two saved steps plus the two recorded ones make four.
        Assert.Equal(4, steps.Count);
        var (click, typing) = (Assert.IsType<ExecutableStep>(steps[1]), Assert.IsType<ExecutableStep>(steps[2]));
        Assert.Equal((typeof(ClickElement), typeof(SendKeysInElement)), (click.ActivityType, typing.ActivityType));
        // The recorded XPaths locate the clicked and typed elements by their id attributes.
        Assert.Equal("//*[@id = 'go']", click.GetPropertyValue("SearchString").XPathSettings!.XPath);
        Assert.Equal("//*[@id = 'name']", typing.GetPropertyValue("SearchString").XPathSettings!.XPath);
        Assert.All(new[] { click, typing }, step =>
        {
            Assert.Equal(ElementSearchBy.XPath, step.GetPropertyValue("SearchBy").Value);
            Assert.Equal("10", step.GetPropertyValue("Timeout").Expression);
        });
        // The typed text becomes a C# string literal with its quotes escaped: hello "robot"
        // becomes "hello \"robot\"".
        Assert.Equal("\"hello \\\"robot\\\"\"", typing.GetPropertyValue(nameof(SendKeysInElement.Keys)).Expression);
        // The recorded steps end up as the selection, in the order they were recorded.
        Assert.Equal([click, typing], document.EditableSteps);
    }

    [AvaloniaFact]
    public async Task A_recorder_that_is_not_found_is_reported_and_the_script_stays_as_it_was()
    {
        var folder = Directory.CreateTempSubdirectory("studio-recorder-").FullName;
        // The program path names a file that does not exist in the new folder.
        Environment.SetEnvironmentVariable(LocalRecorderApp.ProgramVariable, Path.Combine(folder, "missing"));
        var (screen, document) = await OpenScriptAsync(folder);
        Exception? reported = null;
        using (MessageInteractions.Error.RegisterHandler(context =>
               {
                   reported = context.Input;
                   context.SetOutput(Unit.Default);
               }))
        {
            await screen.StartWebRecorder.Execute().ToTask();
        }

        Environment.SetEnvironmentVariable(LocalRecorderApp.ProgramVariable, null);
        Assert.IsType<FileNotFoundException>(reported);
        // The failed launch leaves the script with its two original steps.
        Assert.Equal(2, document.Script.Logic.Childs.Count);
    }

    [Fact]
    public void Typed_text_becomes_a_quoted_literal_and_only_web_actions_become_steps()
    {
        var converter = new GlobalRecorderActionToStepConverter();
        var xpath = new XPathSettings();

        Assert.True(converter.TryConvert(new TypeIntoElementRecorderAction { RecorderMode = RecorderOrPickerMode.Web, XPathSettings = xpath }, out var step));
        // Missing text becomes the empty literal "".
        Assert.Equal("\"\"", step.GetPropertyValue(nameof(SendKeysInElement.Keys)).Expression);
        Assert.True(converter.TryConvert(new TypeIntoElementRecorderAction { RecorderMode = RecorderOrPickerMode.Web, Text = @"C:\a", XPathSettings = xpath }, out step));
        // A backslash is doubled in the literal, so C:\a becomes "C:\\a".
        Assert.Equal("\"C:\\\\a\"", step.GetPropertyValue(nameof(SendKeysInElement.Keys)).Expression);
        // A Desktop-mode action is not converted, and the out step is null.
        Assert.False(converter.TryConvert(new ClickElementRecorderAction { RecorderMode = RecorderOrPickerMode.Desktop, XPathSettings = xpath }, out step));
        Assert.Null(step);
        Assert.False(converter.TryConvert(null, out step));
    }

    /// <summary>The project screen, as the Studio's services make it, with a script of two steps open, and the Recorder's link as the Studio registers it.</summary>
    private static async Task<(ProjectScreenViewModel, ScriptDocumentViewModel)> OpenScriptAsync(string folder)
    {
        // The Studio's Splat registrations are added once, and only if no IRecorderApp is
        // registered yet.
        if (Locator.Current.GetService<IRecorderApp>() is null)
        {
            Locator.CurrentMutable.SplatRegistrationsServices().BuildsSplatRegistrations();
        }

        // The script is saved to disk and opened through the screen, as a user would open it.
        var path = Path.Combine(folder, "Main" + FileSaver.ScriptExtension);
        var script = new Script();
        script.Logic.Add(new PropertySet { VariableName = "x", Expression = "1" }, false);
        script.Logic.Add(new PropertySet { VariableName = "y", Expression = "2" }, false);
        new FileSaver(path).SaveScript(script, path);
        var screen = StudioScreenTests.StudioServices(new ApplicationSettings()).GetRequiredService<MainViewModel>().ProjectScreen;
        await screen.OpenFileAsync(path);
        return (screen, screen.ActiveDocument!);
    }

    private static void AddRecorderStyles()
    {
        // The styles are added only once per application, detected by a style include whose source
        // host is UI.Avalonia.
        if (!Application.Current!.Styles.OfType<StyleInclude>().Any(s => s.Source?.Host == "UI.Avalonia"))
        {
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Tests")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Tests")) { Source = new Uri("avares://UI.Avalonia/Themes/Theme.axaml") });
        }
    }

    /// <summary>The user's click (or typing, with a tab and the text) as the stand-in browser takes it.</summary>
    private async Task UserAsync(string line)
    {
        await Task.Delay(700);
        // Each action is one line appended to the fixture's events file, preceded by a 700 ms
        // pause.
        await File.AppendAllTextAsync(fixture.EventsFile, line + "\n");
    }

    /// <summary>
    /// Hands the single relayed socket stream to the Recorder's RPC.
    /// </summary>
    private sealed class StreamFactory(Stream stream) : IRpcStreamFactory
    {
        public Stream GetRpcStream() => stream;
    }
}
