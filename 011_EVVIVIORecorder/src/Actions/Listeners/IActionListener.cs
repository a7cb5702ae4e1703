/*
 * A disposable listener whose stream yields either a recorded action or an exception.
 */
using OneOf;

using System;

namespace EVVIVIO.Recorder.Actions.Listeners
{
    public interface IActionListener : IDisposable
    {
        IObservable<OneOf<RecorderAction, Exception>> Actions { get; }
    }
}
