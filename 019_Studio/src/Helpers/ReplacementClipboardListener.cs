/*
 * Exposes clipboard changes as an observable stream. Each NotifyAboutClipboardUpdated call pushes
 * one Unit to subscribers, and Dispose completes the stream.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Studio.Project.Helpers;

namespace Studio.Helpers;

internal sealed class ReplacementClipboardListener : IClipboardListener, IDisposable
{
    private readonly ISubject<Unit> _clipboardUpdated;
    public ReplacementClipboardListener()
    {
        _clipboardUpdated = new Subject<Unit>();
        // AsObservable hides the subject, so subscribers cannot push values themselves.
        ClipboardUpdated = _clipboardUpdated.AsObservable();
    }

    public IObservable<Unit> ClipboardUpdated { get; }

    public void Dispose()
    {
        _clipboardUpdated.OnCompleted();
    }

    public void NotifyAboutClipboardUpdated()
    {
        _clipboardUpdated.OnNext(Unit.Default);
    }
}
