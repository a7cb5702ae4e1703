using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using DriverReleases;
using Microsoft.AspNetCore.Builder;
using Splat;

[assembly: AvaloniaTestApplication(typeof(Tests.Installer.TestAppBuilder))]
// One application for the whole run: work a closed window left queued runs in it, not in a torn-down one.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Tests.Installer;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // As in the programs, RxApp.MainThreadScheduler is the UI thread's on every thread: in a
        // test runner ReactiveUI would give worker threads a scheduler that runs work in place.
        ModeDetector.OverrideModeDetector(new ProgramMode());
        return AppBuilder.Configure<global::PluginInstaller.App>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    private sealed class ProgramMode : IModeDetector
    {
        public bool? InUnitTestRunner() => false;
    }
}

/// <summary>
/// The web-driver servers' stand-in, with the installer pointed at it, and a driver folder of the
/// tests' own (the per-user data folder is moved to a temporary one).
/// </summary>
public sealed class InstallerFixture : IAsyncLifetime
{
    private WebApplication? _app;

    public string Url { get; private set; } = "";

    public async Task InitializeAsync()
    {
        _app = DriverReleasesStandIn.Create("http://127.0.0.1:0");
        await _app.StartAsync();
        Url = _app.Urls.First();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        Environment.SetEnvironmentVariable("EVVIVIO_GITHUB_API_URL", Url);
        Environment.SetEnvironmentVariable("EVVIVIO_CHROME_FOR_TESTING_URL", Url + "/chrome-for-testing");
        Environment.SetEnvironmentVariable("EVVIVIO_EDGEDRIVER_URL", Url + "/edgedriver");
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();

    /// <summary>Runs the UI's jobs until the condition holds.</summary>
    public static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 1000 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        Assert.True(condition());
    }
}

[CollectionDefinition("Installer")]
public class InstallerCollection : ICollectionFixture<InstallerFixture>
{
}
