using System.Diagnostics;
using BR.Engine.Recorder;
using EVVIVIO.Recorder.Actions;
using EVVIVIO.Recorder.Options;
using EVVIVIO.Recorder.Rpc;
using EVVIVIO.Recorder.Rpc.Messages;
using Nerdbank.Streams;

namespace Studio.RecorderIntegration;

/// <summary>
/// Starts the Recorder program on this machine (<c>EVVIVIO.Recorder.Desktop --options '&lt;json&gt;'</c>) and plays the
/// Studio's end of its JSON-RPC over the program's standard input and output. The program is the one named by the
/// setting <see cref="ProgramVariable"/> (a <c>.dll</c> is run with <c>dotnet</c>), else the one beside the Studio.
/// </summary>
public sealed class LocalRecorderApp : IRecorderApp
{
    /// <summary>The setting (environment variable) that names the Recorder's program.</summary>
    public const string ProgramVariable = "EVVIVIO_RECORDER_PATH";

    public const string ProgramName = "EVVIVIO.Recorder.Desktop";

    /// <summary>How long the Recorder may take to close after it sent its result, before it is stopped.</summary>
    private static readonly TimeSpan ClosingTime = TimeSpan.FromSeconds(10);

    private readonly IJsonRpcConnector _connector;
    private readonly IRecorderApplicationOptionsSerializer _serializer;

    public LocalRecorderApp(IJsonRpcConnector connector, IRecorderApplicationOptionsSerializer serializer)
    {
        _connector = connector;
        _serializer = serializer;
    }

    public async Task<IReadOnlyList<RecorderAction>> RecordAsync(RecorderApplicationOptions options, CancellationToken cancellationToken)
    {
        var end = new RecorderEnd();
        return (await RunAsync(options, AppRunMode.Recorder, end, end.Received, cancellationToken))?.Actions ?? [];
    }

    public Task<PickerElementMessage?> PickElementAsync(RecorderApplicationOptions options, CancellationToken cancellationToken)
    {
        var end = new PickerEnd();
        return RunAsync(options, AppRunMode.Picker, end, end.Received, cancellationToken);
    }

    public Task<ScraperMessage?> ScrapeAsync(RecorderApplicationOptions options, CancellationToken cancellationToken)
    {
        var end = new ScraperEnd();
        return RunAsync(options, AppRunMode.Scraper, end, end.Received, cancellationToken);
    }

    /// <exception cref="InvalidOperationException">The program ended with an error (its standard error is in the message).</exception>
    /// <exception cref="OperationCanceledException">The token was cancelled; the program is stopped.</exception>
    private async Task<T?> RunAsync<T>(RecorderApplicationOptions options, AppRunMode mode, object studioEnd, TaskCompletionSource<T> received,
        CancellationToken cancellationToken)
        where T : class
    {
        var json = _serializer.Serialize(new RecorderApplicationOptions
        {
            StartupAppMode = mode,
            StartupRecorderPickerMode = options.StartupRecorderPickerMode,
            RootElementOnly = options.RootElementOnly,
            ReverseXPathNodes = options.ReverseXPathNodes,
            ScriptVariableNames = options.ScriptVariableNames,
            UiCultureOverride = options.UiCultureOverride
        });
        using var process = Process.Start(StartInfo(json)) ?? throw new InvalidOperationException($"The Recorder ({ProgramName}) did not start.");
        try
        {
            // Read to the end at once, so that a full pipe never holds the program up.
            var errors = process.StandardError.ReadToEndAsync(CancellationToken.None);
            using var rpc = _connector.Attach(FullDuplexStream.Splice(process.StandardOutput.BaseStream, process.StandardInput.BaseStream), studioEnd);
            var exited = process.WaitForExitAsync(cancellationToken);
            if (await Task.WhenAny(received.Task, exited) == received.Task)
            {
                await Task.WhenAny(exited, Task.Delay(ClosingTime, cancellationToken));
                return await received.Task;
            }

            await exited;
            if (received.Task.IsCompleted)
            {
                return await received.Task;
            }

            return process.ExitCode == 0
                ? null
                : throw new InvalidOperationException($"The Recorder ended with code {process.ExitCode}: {(await errors).Trim()}");
        }
        finally
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
    }

    private static ProcessStartInfo StartInfo(string options)
    {
        var program = Environment.GetEnvironmentVariable(ProgramVariable) is { Length: > 0 } set
            ? set
            : Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? ProgramName + ".exe" : ProgramName);
        if (!File.Exists(program))
        {
            throw new FileNotFoundException($"The Recorder's program is not at {program} (the setting {ProgramVariable} names another).", program);
        }

        var startInfo = program.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
            ? new ProcessStartInfo("dotnet") { ArgumentList = { program } }
            : new ProcessStartInfo(program);
        startInfo.ArgumentList.Add("--options");
        startInfo.ArgumentList.Add(options);
        startInfo.UseShellExecute = false;
        startInfo.RedirectStandardInput = true;
        startInfo.RedirectStandardOutput = true;
        startInfo.RedirectStandardError = true;
        return startInfo;
    }

    // The Studio's end of each mode, one target a mode, since the picker's and the scraper's methods share a name.

    private sealed class RecorderEnd
    {
        internal TaskCompletionSource<RecorderActionsMessage> Received { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void SendRecorderActionsAsync(RecorderActionsMessage message) => Received.TrySetResult(message);
    }

    private sealed class PickerEnd
    {
        internal TaskCompletionSource<PickerElementMessage> Received { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void SendPickerElementAsync(PickerElementMessage message) => Received.TrySetResult(message);
    }

    private sealed class ScraperEnd
    {
        internal TaskCompletionSource<ScraperMessage> Received { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void SendPickerElementAsync(ScraperMessage message) => Received.TrySetResult(message);
    }
}
