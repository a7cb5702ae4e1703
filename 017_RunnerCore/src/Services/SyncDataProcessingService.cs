using System.Threading.Channels;
using Runner.Core.Models.Messages;
using Runner.Logging;

namespace Runner.Core.Services;

/// <summary>
/// Runs message handlers one at a time on a background worker, in the order they were given, so
/// work on shared data (such as a history file) never overlaps. After <see cref="Stop"/> the
/// handlers already given still run; new ones are canceled.
/// </summary>
public sealed class SyncDataProcessingService<T> : ISyncDataProcessingService<T>
{
    private readonly Channel<MessageHandler<T>> _handlers =
        Channel.CreateUnbounded<MessageHandler<T>>(new UnboundedChannelOptions { SingleReader = true });

    public SyncDataProcessingService()
    {
        Completion = Task.Run(ProcessAsync);
    }

    /// <summary>Completes once the service is stopped and every handler given before has run.</summary>
    public Task Completion { get; }

    /// <summary>Queues the handler; it runs after every handler queued before it.</summary>
    public void Execute(MessageHandler<T> message)
    {
        ArgumentNullException.ThrowIfNull(message);

        if (!_handlers.Writer.TryWrite(message))
        {
            message.Cancel();
        }
    }

    public void Stop()
    {
        _handlers.Writer.TryComplete();
    }

    private async Task ProcessAsync()
    {
        await foreach (MessageHandler<T> handler in _handlers.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            await handler.HandleAsync().ConfigureAwait(false);

            if (handler.Completion.IsFaulted)
            {
                RunnerLogger.Error($"Sync data processing of {typeof(T).Name} failed: {handler.Completion.Exception?.GetBaseException().Message}");
            }
        }
    }
}
