using System.Diagnostics;
using Tests.DesktopLinux;

namespace Tests.Studio;

/// <summary>The Studio program itself, on the desktop session.</summary>
[Collection("Desktop session")]
public class StudioProgramTests
{
    private static readonly string Program = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "..", "..", "..", "..", "019_Studio", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0", "Studio"));

    private static string Run(string file, string arguments)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }

    /// <summary>Starts the Studio over the data folder; gives the process and its main window once that shows.</summary>
    private static async Task<(Process Studio, string Window)> StartAsync(string data)
    {
        var start = new ProcessStartInfo(Program) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["EVVIVIO_STUDIO_DATA_DIR"] = data;
        var studio = Process.Start(start)!;
        var window = "";
        await DesktopSession.WaitUntilAsync(() =>
        {
            window = Run("xdotool", $"search --onlyvisible --pid {studio.Id}");
            return Task.FromResult(window.Length > 0 || studio.HasExited);
        });

        Assert.False(studio.HasExited, studio.HasExited ? studio.StandardError.ReadToEnd() : "");
        return (studio, window.Split('\n')[0]);
    }

    [Fact]
    public async Task The_Studio_starts_with_every_service_resolved_over_its_settings_file_and_shows_its_main_window()
    {
        var data = Directory.CreateTempSubdirectory("studio-program-").FullName;
        File.WriteAllText(Path.Combine(data, "settings.json"), """{ "Language": "RUSSIAN", "AppTheme": "Dark" }""");
        var (studio, window) = await StartAsync(data);
        try
        {
            Assert.Equal("EVVIVIO Studio", Run("xdotool", $"getwindowname {window}"));
            Assert.True(Directory.Exists(Path.Combine(data, "logs")));
        }
        finally
        {
            studio.Kill();
        }
    }

    [Fact]
    public async Task A_setting_that_cannot_be_saved_shows_the_save_error_box_registered_at_start()
    {
        var data = Directory.CreateTempSubdirectory("studio-program-").FullName;
        // A folder where the settings file goes: saving it fails.
        Directory.CreateDirectory(Path.Combine(data, "settings.json"));
        var (studio, window) = await StartAsync(data);
        try
        {
            // The toolbar's Settings, then the settings screen's auto-save box (its layout is 1522
            // wide, centred in the session's 1024 wide window); again while a busy start has not
            // yet taken the clicks.
            await DesktopSession.WaitUntilAsync(async () =>
            {
                Run("xdotool", $"mousemove --window {window} 290 18 click 1");
                await Task.Delay(2000);
                Run("xdotool", $"mousemove --window {window} 531 500 click 1");
                await Task.Delay(2000);
                return Run("xdotool", "search --onlyvisible --name \"Save error\"").Length > 0;
            });
        }
        finally
        {
            studio.Kill();
        }
    }
}
