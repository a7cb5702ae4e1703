/*
 * Starts the built Runner executable twice on one data folder and checks that the second process
 * exits by itself while the first keeps running with a visible window.
 */
using System.Diagnostics;
using Tests.DesktopLinux;

namespace Tests.Runner;

/// <summary>The Runner program itself, on the desktop session.</summary>
[Collection("Desktop session")]
public class RunnerProgramTests
{
    /// <summary>The program as its own build made it: the single-instance check looks for a process named Runner.</summary>
    internal static readonly string Program = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "..", "..", "..", "..", "016_Runner", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0", "Runner"));

    /// <summary>
    /// Each process gets its data folder through an environment variable; output is redirected but
    /// never read.
    /// </summary>
    private static Process Start(string dataFolder)
    {
        var start = new ProcessStartInfo(Program) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["EVVIVIO_RUNNER_DATA_DIR"] = dataFolder;
        return Process.Start(start)!;
    }

    [Fact]
    public async Task A_second_Runner_ends_at_once_while_the_first_shows_its_window()
    {
        var data = Directory.CreateTempSubdirectory("runner-program-").FullName;
        using var first = Start(data);
        try
        {
            await DesktopSession.WaitUntilAsync(() =>
            {
                // Polls xdotool for visible windows owned by the first process; any output means
                // its window is up.
                var search = Process.Start(new ProcessStartInfo("xdotool", $"search --onlyvisible --pid {first.Id}") { RedirectStandardOutput = true })!;
                return Task.FromResult(search.StandardOutput.ReadToEnd().Trim().Length > 0);
            });

            // The second process shares the first one's data folder.
            using var second = Start(data);
            // The second process must exit within fifteen seconds, while the first is still alive.
            Assert.True(second.WaitForExit(15_000));
            Assert.False(first.HasExited);
        }
        finally
        {
            // The first process is killed whatever the outcome; the temporary data folder is left
            // in place.
            first.Kill();
        }
    }
}
