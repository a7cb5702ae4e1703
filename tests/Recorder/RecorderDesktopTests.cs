using System.Diagnostics;
using System.Drawing;
using Activities.Desktop.Core;
using BR.Recorder;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc;
using Nerdbank.Streams;
using Tests.DesktopLinux;
using static Tests.Recorder.RecorderHost;

namespace Tests.Recorder;

/// <summary>The Recorder on the desktop session: the program itself, and the desktop picker on GTK's widget factory.</summary>
[Collection("Desktop session")]
public class RecorderDesktopTests(DesktopSession session)
{

    /// <summary>
    /// Runs one xdotool command and returns its trimmed standard output. For a search this is the
    /// matching window IDs, one per line, or an empty string when nothing matches.
    /// </summary>
    private static string XDoTool(string arguments)
    {
        var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Trim();
    }

    /// <summary>The Recorder's program, run on the tests' own dependencies (the Studio's build ships it beside its own).</summary>
    private static Process StartRecorder(string options) => Process.Start(new ProcessStartInfo("dotnet")
    {
        ArgumentList =
        {
            "exec", "--runtimeconfig", Path.Combine(AppContext.BaseDirectory, "Tests.runtimeconfig.json"),
            "--depsfile", Path.Combine(AppContext.BaseDirectory, "Tests.deps.json"),
            Path.Combine(AppContext.BaseDirectory, "EVVIVIO.Recorder.Desktop.dll"), "--options", options
        },
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
    })!;

    [Fact]
    public async Task The_program_opens_the_window_of_each_mode_answers_over_its_standard_streams_and_refuses_bad_options()
    {
        // The picker and scraper windows are only checked to appear for the child's process ID,
        // and are then killed.
        foreach (var mode in new[] { AppRunMode.Picker, AppRunMode.Scraper })
        {
            using var other = StartRecorder(Options(mode, RecorderOrPickerMode.Desktop));
            await DesktopSession.WaitUntilAsync(() => Task.FromResult(XDoTool($"search --onlyvisible --pid {other.Id}").Length > 0));
            other.Kill();
        }

        using var recorder = StartRecorder(Options(AppRunMode.Recorder, RecorderOrPickerMode.Web));
        var studio = new RecorderStudio();
        // Splice joins the child's output, for reading, and its input, for writing, into one
        // duplex stream. The Recorder's calls then land on the studio object.
        using var rpc = new JsonRpcConnector().Attach(FullDuplexStream.Splice(recorder.StandardOutput.BaseStream, recorder.StandardInput.BaseStream), studio);
        var window = "";
        // The window is found by its title. Several IDs may come back, so only the first line is
        // used.
        await DesktopSession.WaitUntilAsync(() => Task.FromResult((window = XDoTool("search --onlyvisible --name \"EVVIVIO Recorder\"")).Length > 0));
        // Save and close: the third control that takes the focus.
        XDoTool($"windowactivate --sync {window.Split('\n')[0]}");
        XDoTool("key --delay 200 Tab Tab Tab Return");
        // Saving with nothing recorded sends an empty action list, and the program must then exit
        // within 20 seconds.
        Assert.Empty((await studio.MessageAsync()).Actions);
        Assert.True(recorder.WaitForExit(20_000));

        // An unknown startup mode must be reported on standard error and end the process with exit
        // code 2.
        using var bad = StartRecorder("{\"StartupAppMode\": \"Nowhere\"}");
        Assert.Contains("The options are not valid", await bad.StandardError.ReadToEndAsync());
        await bad.WaitForExitAsync();
        Assert.Equal(2, bad.ExitCode);
    }

    [Fact]
    public async Task The_desktop_picker_program_picks_checks_and_sends_the_element_then_ends()
    {
        // The check box is found through the session's provider before the picker starts, so its
        // screen rectangle is known in advance.
        var checkBox = (await session.Provider.GetElementsByXPathAsync($"/application[@Name = '{DesktopSession.AppName}']//check_box[@Index = '14']")).OfType<UIElement>().Single();
        var rect = checkBox.GetRectangle();
        using var recorder = StartRecorder(Options(AppRunMode.Picker, RecorderOrPickerMode.Desktop));
        var studio = new PickerStudio();
        using var rpc = new JsonRpcConnector().Attach(FullDuplexStream.Splice(recorder.StandardOutput.BaseStream, recorder.StandardInput.BaseStream), studio);
        var window = "";
        await DesktopSession.WaitUntilAsync(() => Task.FromResult((window = XDoTool($"search --onlyvisible --pid {recorder.Id}")).Length > 0));
        await Task.Delay(2000);
        // The window manager shows the window on the whole screen: its buttons are at these places.
        void Press(int x, int y) => XDoTool($"windowactivate --sync {window.Split('\n')[0]} mousemove --window {window.Split('\n')[0]} {x} {y} click 1");

        Press(763, 52); // Pick an element
        XDoTool($"search --onlyvisible --name {DesktopSession.AppName} windowactivate --sync");
        // The centre is the rectangle's origin plus half its size. The pointer first moves to five
        // pixels left of it and then onto it, so the final position is reached by a real pointer
        // movement.
        var center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        XDoTool($"mousemove {center.X - 5} {center.Y}");
        await Task.Delay(200);
        XDoTool($"mousemove {center.X} {center.Y}");
        await Task.Delay(1500);
        XDoTool("click 1");
        await Task.Delay(3000);
        Press(64, 702); // Check XPath, which shows the highlighter's frame
        await Task.Delay(3000);
        Press(259, 740); // Save and close

        // The XPath sent to the Studio must end with the picked check box's name and index.
        Assert.EndsWith("/check_box[@Name = 'checkbutton' and @Index = '14']", (await studio.MessageAsync()).XPathSettings.XPath);
        Assert.True(recorder.WaitForExit(20_000));
    }
}
