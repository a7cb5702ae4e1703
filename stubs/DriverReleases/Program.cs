// Stands in for the web-driver download servers (GitHub releases API, Chrome for Testing,
// Edge driver storage), which can't be reached here, for local runs and tests.
namespace DriverReleases;

static class Program
{
    // Usage: DriverReleases [--urls http://127.0.0.1:PORT]   (port 0 = any free port)
    static async Task Main(string[] args)
    {
        var url = "http://127.0.0.1:0";
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
        }
        var app = DriverReleasesStandIn.Create(url);
        await app.StartAsync();
        Console.WriteLine($"Listening on {app.Urls.First()}");
        await app.WaitForShutdownAsync();
    }
}
