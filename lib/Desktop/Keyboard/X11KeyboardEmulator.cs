using System.Runtime.Versioning;
using XdoLib;

namespace Desktop.Core.Keyboard;

/// <summary>Types through libxdo (XTEST), 12 ms between keys as xdotool does.</summary>
[SupportedOSPlatform("linux")]
public sealed class X11KeyboardEmulator : IKeyboardEmulator, IDisposable
{
    private static readonly TimeSpan KeyDelay = TimeSpan.FromMilliseconds(12);

    private readonly Lock _gate = new();
    private Xdo? _xdo;
    private bool _disposed;

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException">No X display, or libxdo failed.</exception>
    public void TypeText(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        lock (_gate)
            GetXdo().EnterText(text, KeyDelay);
    }

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException">No X display, or a key name is unknown.</exception>
    public void SendKeys(string keySequence)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(keySequence);
        lock (_gate)
        {
            // libxdo takes one combination at a time.
            foreach (var combination in keySequence.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                GetXdo().SendKeySequence(combination, KeyDelay);
        }
    }

    /// <summary>Frees the libxdo instance and its display connection.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _xdo?.Dispose();
            _xdo = null;
        }
    }

    /// <summary>The instance, made on first use and kept.</summary>
    private Xdo GetXdo()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        return _xdo ??= new Xdo();
    }
}
