/*
 * Hosts the Recorder inside the test process under Avalonia.Headless. It builds the Recorder's
 * services and main window the way its start-up does, but gives it one end of an in-memory duplex
 * stream pair. The other end is attached through JSON-RPC to a studio object, so the Recorder's
 * calls reach the StudioEnd subclasses below, each of which completes a task source with the first
 * message. Dispose closes the window first, then the RPC client, then the services.
 */
using Avalonia;
using Avalonia.Markup.Xaml.Styling;
using BR.Engine.Recorder;
using BR.Recorder;
using EVVIVIO.Recorder.CommandLine;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;
using Microsoft.Extensions.DependencyInjection;
using Nerdbank.Streams;
using App = EVVIVIO.Recorder.Desktop.App;

namespace Tests.Recorder;

/// <summary>
/// The Recorder as its start-up joins it, in this process under Avalonia.Headless, with a test
/// playing the Studio at the other end of its JSON-RPC stream.
/// </summary>
public sealed class RecorderHost : IDisposable
{
    private readonly ServiceProvider _services;
    private readonly IJsonRpcClient _studio;

    public RecorderHost(AppRunMode mode, RecorderOrPickerMode pickerMode, object studio)
    {
        // The application is shared by every host in the process, so the themes are added only
        // once. The check looks for a style include already coming from that host.
        if (!Application.Current!.Styles.OfType<StyleInclude>().Any(s => s.Source?.Host == "UI.Avalonia"))
        {
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Tests")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://Tests")) { Source = new Uri("avares://UI.Avalonia/Themes/Theme.axaml") });
        }

        var (recorderEnd, studioEnd) = FullDuplexStream.CreatePair();
        // The factory hands the Recorder its end of the pair as its RPC stream.
        _services = App.ConfigureServices(new RunOptions { ApplicationOptions = Options(mode, pickerMode) }, new StreamFactory(recorderEnd));
        _studio = new JsonRpcConnector().Attach(studioEnd, studio);
        Window = App.CreateMainWindow(_services);
    }

    public Avalonia.Controls.Window Window { get; }

    /// <summary>
    /// Serialized start-up options fix the UI culture to en-US, so window titles and texts are the
    /// same on every machine.
    /// </summary>
    public static string Options(AppRunMode mode, RecorderOrPickerMode pickerMode) =>
        new RecorderApplicationOptionsJsonSerializer().Serialize(new RecorderApplicationOptions
        {
            StartupAppMode = mode,
            StartupRecorderPickerMode = pickerMode,
            UiCultureOverride = System.Globalization.CultureInfo.GetCultureInfo("en-US")
        });

    /// <summary>
    /// Polls the condition every 100 ms. The assertion fails the test once the deadline has passed,
    /// which is 20 seconds by default.
    /// </summary>
    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 20)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "Timed out.");
            await Task.Delay(100);
        }
    }

    public void Dispose()
    {
        Window.Close();
        _studio.Dispose();
        _services.Dispose();
    }

    private sealed class StreamFactory(Stream stream) : IRpcStreamFactory
    {
        public Stream GetRpcStream() => stream;
    }
}

/// <summary>The Studio's end of each mode: one target a mode, as the two pickers' methods share a name.</summary>
public class StudioEnd<T>
{
    /// <summary>
    /// Continuations run asynchronously, so completing the source from an RPC call does not run the
    /// awaiting test's code inline on that call.
    /// </summary>
    public TaskCompletionSource<T> Received { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Throws TimeoutException if no message has arrived within 20 seconds.
    /// </summary>
    public Task<T> MessageAsync() => Received.Task.WaitAsync(TimeSpan.FromSeconds(20));
}

public sealed class RecorderStudio : StudioEnd<RecorderActionsMessage>
{
    /// <summary>
    /// Only the first message counts, because TrySetResult ignores any later one.
    /// </summary>
    public void SendRecorderActionsAsync(RecorderActionsMessage message) => Received.TrySetResult(message);
}

public sealed class PickerStudio : StudioEnd<PickerElementMessage>
{
    public void SendPickerElementAsync(PickerElementMessage message) => Received.TrySetResult(message);
}

public sealed class ScraperStudio : StudioEnd<ScraperMessage>
{
    public void SendPickerElementAsync(ScraperMessage message) => Received.TrySetResult(message);
}
