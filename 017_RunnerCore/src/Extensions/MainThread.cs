using System.Reactive.Concurrency;

using ReactiveUI;

namespace Runner.Core.Extensions;

/// <summary>Runs work on the UI's main thread from any thread.</summary>
internal static class MainThread
{
    /// <summary>Runs the action on the main thread; the task ends when it has run.</summary>
    internal static Task OnMainThread(Action action)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        RxApp.MainThreadScheduler.Schedule(() =>
        {
            try
            {
                action();
                done.TrySetResult();
            }
            catch (Exception exception)
            {
                done.TrySetException(exception);
            }
        });
        return done.Task;
    }
}
