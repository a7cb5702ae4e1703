/*
 * Blocks the calling thread until a task finishes, so synchronous code can call async methods.
 * Both methods await the task on a thread-pool thread, which means continuations need no caller
 * context. They record any exception and signal an event the caller waits on. The exception is
 * then rethrown on the caller with its original stack trace.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Activities.Web.Core.CoreBrowsers;

public static class TaskExtensions
{
    public static T GetTaskResultSync<T>(this Task<T> task)
    {
        using var resetEvent = new ManualResetEventSlim();
        ExceptionDispatchInfo? exception = null;
        var value = default(T)!;

        Task.Run(async () =>
        {
            try
            {
                value = await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                exception = ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                resetEvent.Set();
            }
        });

        resetEvent.Wait();
        // Awaiting unwraps faults, so the first inner exception is rethrown here, not
        // AggregateException.
        exception?.Throw();
        return value;
    }

    public static void TaskRunSync(this Task task)
    {
        using var resetEvent = new ManualResetEventSlim();
        ExceptionDispatchInfo? exception = null;

        Task.Run(async () =>
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                exception = ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                resetEvent.Set();
            }
        });

        resetEvent.Wait();
        exception?.Throw();
    }
}
