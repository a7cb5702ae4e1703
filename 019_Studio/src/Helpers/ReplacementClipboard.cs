/*
 * Implements Avalonia's clipboard over a static in-memory cache keyed by format name, held by one
 * shared instance. If the service locator supplies a ReplacementClipboardListener at construction,
 * data objects set here are also sent through a shared-memory buffer. Data received from that
 * buffer is merged into the cache, and each change raises the listener's notification. On Linux,
 * text that is set is also written to the system clipboard through xsel.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Splat;
using Studio.Project.Helpers;

namespace Studio.Helpers;

internal sealed class ReplacementClipboard : IClipboard, IDisposable
{
    /// <summary>
    /// The cache is static, so all instances and threads see the same entries. Keys are format
    /// names such as DataFormats.Text.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object?> _cache = new();
    /// <summary>
    /// The instance is created when the type is initialized. The listener must already be
    /// registered in the locator by then, or sharing and notifications stay off for the whole
    /// process.
    /// </summary>
    private static readonly ReplacementClipboard _generalClipboard = new();
    private readonly SharedMemoryBuffer? _sharedMemoryBuffer;
    private readonly ReplacementClipboardListener? _listener;

    private ReplacementClipboard()
    {
        if (Splat.Locator.Current.GetService<IClipboardListener>() is ReplacementClipboardListener listener)
        {
            _listener = listener;

            _sharedMemoryBuffer = new SharedMemoryBuffer(nameof(ReplacementClipboard));
            _sharedMemoryBuffer.Received += SharedMemoryBuffer_Received;
        }
    }

    private void SharedMemoryBuffer_Received(object? sender, SharedMemoryBuffer.SharedDataReceivedEventArgs e)
    {
        foreach (var key in e.Data.Keys)
        {
            // A received value overwrites the entry for the same format and leaves other formats
            // in place.
            _cache[key] = e.Data[key];
        }

        _listener?.NotifyAboutClipboardUpdated();
    }

    public Task<string?> GetTextAsync()
    {
        string? result = null;
        if (_cache.TryGetValue(DataFormats.Text, out var cachedText) && cachedText is not null)
        {
            result = (string)cachedText;
        }

        return Task.FromResult(result);
    }

    public Task SetTextAsync(string? text)
    {
        if (OperatingSystem.IsLinux())
        {
            CopyToClipboardLinux(text);
        }

        _cache[DataFormats.Text] = text;
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task ClearAsync()
    {
        _cache.Clear();
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task SetDataObjectAsync(IDataObject data)
    {
        foreach (var key in data.GetDataFormats())
        {
            _cache[key] = data.Get(key);
        }

        // Only data objects go to the shared buffer. SetTextAsync and ClearAsync change just the
        // local cache, plus xsel on Linux for text.
        _sharedMemoryBuffer?.Send(data);
        _listener?.NotifyAboutClipboardUpdated();
        return Task.CompletedTask;
    }

    public Task<string[]> GetFormatsAsync()
    {
        return Task.FromResult(_cache.Keys.ToArray());
    }

    public Task<object?> GetDataAsync(string format)
    {
        _cache.TryGetValue(format, out var data);
        return Task.FromResult(data);
    }

    public static ReplacementClipboard GetReplacementClipboard()
    {
        return _generalClipboard;
    }

    public void Dispose()
    {
        _sharedMemoryBuffer?.Dispose();
    }

    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    private static void CopyToClipboardLinux(string? text)
    {
        using var process = new Process();
        process.StartInfo.FileName = "/bin/bash";
        process.StartInfo.Arguments = "-c \"xsel --clipboard\"";
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.CreateNoWindow = true;

        // The process is started and given the text but is not waited for. Closing standard input
        // gives xsel end of input.
        process.Start();
        process.StandardInput.Write(text ?? string.Empty);
        process.StandardInput.Close();
    }
}
