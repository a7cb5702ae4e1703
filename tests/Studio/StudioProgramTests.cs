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

    [Fact]
    public async Task The_Studio_starts_with_every_service_resolved_over_its_settings_file_and_shows_its_main_window()
    {
        var data = Directory.CreateTempSubdirectory("studio-program-").FullName;
        File.WriteAllText(Path.Combine(data, "settings.json"), """{ "Language": "RUSSIAN", "AppTheme": "Dark" }""");
        var start = new ProcessStartInfo(Program) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["EVVIVIO_STUDIO_DATA_DIR"] = data;
        using var studio = Process.Start(start)!;
        try
        {
            var window = "";
            await DesktopSession.WaitUntilAsync(() =>
            {
                window = Run("xdotool", $"search --onlyvisible --pid {studio.Id}");
                return Task.FromResult(window.Length > 0 || studio.HasExited);
            });

            Assert.False(studio.HasExited, studio.HasExited ? studio.StandardError.ReadToEnd() : "");
            Assert.Equal("EVVIVIO Studio", Run("xdotool", $"getwindowname {window.Split('\n')[0]}"));
            Assert.True(Directory.Exists(Path.Combine(data, "logs")));
        }
        finally
        {
            studio.Kill();
        }
    }
}
