namespace Runner.Core.Models.Messages;

/// <summary>
/// A piece of data and the work to do with it, handed to an
/// <c>ISyncDataProcessingService&lt;T&gt;</c> that runs handlers one at a time, in the order
/// they were given. <see cref="Completion"/> tells the caller when its handler has run.
/// </summary>
public class MessageHandler<T>
{
    private readonly TaskCompletionSource _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public MessageHandler(T data, Func<T, Task> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        Data = data;
        Handler = handler;
    }

    public T Data { get; }

    public Func<T, Task> Handler { get; }

    /// <summary>
    /// Completes when the handler has run; faults with the handler's exception, and is canceled
    /// when the handler is refused (the service was stopped).
    /// </summary>
    public Task Completion => _completion.Task;

    /// <summary>
    /// Runs the handler once; an exception goes to <see cref="Completion"/> rather than to the
    /// caller, so a processing loop goes on with the next handler.
    /// </summary>
    public async Task HandleAsync()
    {
        try
        {
            await Handler(Data).ConfigureAwait(false);
            _completion.TrySetResult();
        }
        catch (Exception exception)
        {
            _completion.TrySetException(exception);
        }
    }

    /// <summary>Marks the handler as never to be run.</summary>
    public void Cancel() => _completion.TrySetCanceled();
}
