using System.Collections.Concurrent;
using Runner.Logging;

namespace Runner.Core.Models.Messages.MessagesManagement.MessagesQueue;

/// <summary>
/// The log lines of one robot launch, on their way to the chat and history. The robot's events
/// enqueue lines at any rate; <see cref="StartDequeueMessages"/> sends them in batches, one chat
/// message per batch, until <see cref="FinishDequeueMessages"/> has flushed the rest.
/// </summary>
public class RobotMessagesQueue
{
    /// <summary>Milliseconds between two batches.</summary>
    private const int DequeueInterval = 100;

    /// <summary>Most lines put into one chat message.</summary>
    private const int MaxLinesInMessage = 200;

    private readonly Guid _launchId;
    private readonly MessagesManager _messagesManager;
    private readonly string _displayName;
    private readonly ConcurrentQueue<string> _lines = new();
    private readonly TaskCompletionSource _dequeueFinished = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly object _stateLock = new();

    private bool _started;
    private bool _finishRequested;

    public RobotMessagesQueue(Guid launchId, MessagesManager messagesManager, string displayName)
    {
        _launchId = launchId;
        _messagesManager = messagesManager ?? throw new ArgumentNullException(nameof(messagesManager));
        _displayName = displayName ?? string.Empty;
    }

    /// <summary>True from the start of dequeuing until every line has been sent after the finish.</summary>
    public bool DequeueEnabled { get; private set; }

    /// <summary>Queues one log line; empty lines are dropped.</summary>
    public void Enqueue(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            _lines.Enqueue(message);
        }
    }

    /// <summary>
    /// Sends the queued lines until the finish is asked for and the queue is empty. Does nothing when
    /// already started or already finished.
    /// </summary>
    public async Task StartDequeueMessages()
    {
        lock (_stateLock)
        {
            if (_started || _finishRequested)
            {
                return;
            }

            _started = true;
            DequeueEnabled = true;
        }

        try
        {
            while (true)
            {
                bool finishing = Volatile.Read(ref _finishRequested);
                await SendBatchesAsync().ConfigureAwait(false);

                if (finishing && _lines.IsEmpty)
                {
                    break;
                }

                await Task.Delay(DequeueInterval).ConfigureAwait(false);
            }
        }
        finally
        {
            DequeueEnabled = false;
            _dequeueFinished.TrySetResult();
        }
    }

    /// <summary>
    /// Asks the dequeuing to end once the queue is empty and waits for it; when it never started,
    /// sends the queued lines itself.
    /// </summary>
    public async Task FinishDequeueMessages()
    {
        bool started;
        lock (_stateLock)
        {
            started = _started;
            Volatile.Write(ref _finishRequested, true);
        }

        if (started)
        {
            await _dequeueFinished.Task.ConfigureAwait(false);
            return;
        }

        await SendBatchesAsync().ConfigureAwait(false);
    }

    private async Task SendBatchesAsync()
    {
        while (!_lines.IsEmpty)
        {
            var batch = new List<string>();
            while (batch.Count < MaxLinesInMessage && _lines.TryDequeue(out string? line))
            {
                batch.Add(line);
            }

            if (batch.Count == 0)
            {
                return;
            }

            try
            {
                await _messagesManager.MakeAndSendRobotLogMessage(batch, _launchId, _displayName).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                RunnerLogger.Error($"Robot log of launch {_launchId} was not sent: {exception.Message}");
            }
        }
    }
}
