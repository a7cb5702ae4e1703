using System.Reactive;

namespace Studio.Project.Helpers;

/// <summary>Tells when the content of the clipboard changed.</summary>
public interface IClipboardListener
{
    /// <summary>Ticks after each change of the clipboard's content.</summary>
    IObservable<Unit> ClipboardUpdated { get; }
}
