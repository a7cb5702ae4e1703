using System.IO.Pipes;
using System.Text.Json;
using Robot.Core.EventArgs;

namespace Runner.ActivitiesCommunication
{
    /// <summary>
    /// What a robot's interactive step and the Runner say to each other over the pipe: the step
    /// sends its prompt, the Runner answers with the user's reply or the default message.
    /// </summary>
    public class CommunicatorMessage
    {
        public string Text { get; set; } = string.Empty;

        public string? Title { get; set; }

        /// <summary>Seconds the step waits for the user; zero or less for no limit.</summary>
        public int Timeout { get; set; }

        /// <summary>Whether an input box asks for a file path.</summary>
        public bool IsSelectFile { get; set; }

        /// <summary>"MessageBox" or "InputBox".</summary>
        public string? TypeMessage { get; set; }

        /// <summary>The answer sent when the user does not reply: go on with an empty text.</summary>
        public static CommunicatorMessage DefaultMessage => new();
    }

    public static class ActivitiesCommunicator
    {
        /// <summary>The pipe on which the Runner listens for the steps of the robots it runs.</summary>
        public const string PipeServerName = "EvvivioRunnerActivities";
    }

    public static class RunnerInfo
    {
        /// <summary>The Runner's own id in this protocol; as a timeout it answers at once.</summary>
        public const int RUNNER_ID = 0;
    }

    /// <summary>The robot's side: sends one message and blocks until the Runner answers it.</summary>
    public class CommunicatorActivityClient
    {
        private const int ConnectTimeout = 10000;

        private readonly string _serverName;
        private readonly string _pipeName;

        public CommunicatorActivityClient(string serverName, string pipeName)
        {
            _serverName = serverName;
            _pipeName = pipeName;
        }

        public CommunicatorMessage Send(CommunicatorMessage message)
        {
            using var pipe = new NamedPipeClientStream(_serverName, _pipeName, PipeDirection.InOut);
            try
            {
                pipe.Connect(ConnectTimeout);
            }
            catch (TimeoutException e)
            {
                throw new TimeoutException($"No Runner listens on the pipe {_pipeName}.", e);
            }

            var writer = new StreamWriter(pipe, leaveOpen: true) { AutoFlush = true };
            writer.WriteLine(JsonSerializer.Serialize(message));
            var answer = new StreamReader(pipe, leaveOpen: true).ReadLine()
                         ?? throw new IOException("The Runner closed the pipe without an answer.");
            return JsonSerializer.Deserialize<CommunicatorMessage>(answer)!;
        }
    }

    /// <summary>
    /// The Runner's side for one robot run: takes the steps' messages one at a time, raises
    /// <see cref="RecieveMessage"/> and keeps the step waiting until <see cref="Send"/> answers it.
    /// </summary>
    public class CommunicatorActivityServer : IDisposable
    {
        private readonly object _sync = new();
        private bool _disposed;
        private NamedPipeServerStream? _waiting;
        private TaskCompletionSource? _answered;
        private CancellationTokenSource? _defaultReply;

        internal CommunicatorActivityServer(Guid contactTaskGuid, Guid contactSourceGuid)
        {
            ContactTaskGuid = contactTaskGuid;
            ContactSourceGuid = contactSourceGuid;
        }

        /// <summary>A step sent a prompt.</summary>
        public event EventHandler<CommunicatorMessage>? RecieveMessage;

        /// <summary>A prompt was answered.</summary>
        public event EventHandler<CommunicatorMessage>? AnswerMessage;

        /// <summary>The robot ended: true when it was stopped, false on an error.</summary>
        public event EventHandler<bool>? OnErrorOrException;

        public Guid ContactTaskGuid { get; }

        public Guid ContactSourceGuid { get; }

        public Guid LaunchId { get; set; }

        public bool RobotStopped { get; private set; }

        /// <summary>Whether a step waits for its answer.</summary>
        public bool IsWaitingSend
        {
            get
            {
                lock (_sync)
                {
                    return _waiting != null;
                }
            }
        }

        /// <summary>Answers the waiting step; does nothing when none waits.</summary>
        public void Send(CommunicatorMessage message)
        {
            if (!IsWaitingSend)
            {
                return;
            }

            // Raised before the step gets its answer, so the handlers are done before the robot
            // can send its next prompt.
            AnswerMessage?.Invoke(this, message);

            lock (_sync)
            {
                if (_waiting == null)
                {
                    return;
                }

                try
                {
                    new StreamWriter(_waiting, leaveOpen: true) { AutoFlush = true }.WriteLine(JsonSerializer.Serialize(message));
                }
                catch (IOException)
                {
                    // The robot is gone; the prompt counts as answered all the same.
                }

                _waiting.Dispose();
                _waiting = null;
                _defaultReply?.Cancel();
                _answered?.TrySetResult();
            }
        }

        /// <summary>
        /// Answers the waiting step with the default message after <paramref name="timeout"/>
        /// seconds, unless the user answers first; <paramref name="onTimeout"/> runs before that
        /// answer. A later call replaces an earlier one.
        /// </summary>
        public void SendDefaultMessage(int timeout, Func<Task>? onTimeout = null)
        {
            CancellationToken token;
            TaskCompletionSource? prompt;
            lock (_sync)
            {
                _defaultReply?.Cancel();
                if (_waiting == null)
                {
                    return;
                }

                _defaultReply = new CancellationTokenSource();
                token = _defaultReply.Token;
                prompt = _answered;
            }

            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(timeout, 0)), token);
                if (onTimeout != null)
                {
                    await onTimeout();
                }

                lock (_sync)
                {
                    if (token.IsCancellationRequested || _answered != prompt)
                    {
                        return;
                    }
                }

                Send(CommunicatorMessage.DefaultMessage);
            }, token);
        }

        public void Robot_OnStop(object? sender, DataReceivedEventArgs e)
        {
            RobotStopped = true;
            OnErrorOrException?.Invoke(this, true);
        }

        public void Robot_OnException(object? sender, LogRobotEventArgs e)
        {
            RobotStopped = true;
            OnErrorOrException?.Invoke(this, false);
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _defaultReply?.Cancel();
                _waiting?.Dispose();
                _waiting = null;
                _answered?.TrySetResult();
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Takes a prompt read from the pipe and tells it; the result completes once it is
        /// answered, or at once when this server is closed.
        /// </summary>
        internal Task ReceiveAsync(NamedPipeServerStream pipe, CommunicatorMessage message)
        {
            var answered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_sync)
            {
                if (_disposed)
                {
                    pipe.Dispose();
                    return Task.CompletedTask;
                }

                _waiting = pipe;
                _answered = answered;
            }

            RecieveMessage?.Invoke(this, message);
            return answered.Task;
        }
    }

    /// <summary>Holds the server of the robot run that the Runner talks to now.</summary>
    public static class CommunicatorActivityServerFactory
    {
        private static CommunicatorActivityServer? _current;

        // One listener for the process, started with the first server: each prompt goes to the
        // server that is current when it arrives. When each server had its own listener, a
        // closing one could take the robot's connection from the new one and lose the prompt.
        private static readonly Lazy<Task> Listener = new(() => Task.Run(ListenAsync));

        /// <summary>The current server; null before the first run.</summary>
        public static CommunicatorActivityServer? GetServer() => _current;

        /// <summary>Closes the current server and starts one for a new run.</summary>
        public static CommunicatorActivityServer GetServer(Guid taskGuid, Guid sourceGuid)
        {
            _current?.Dispose();
            _current = new CommunicatorActivityServer(taskGuid, sourceGuid);
            _ = Listener.Value;
            return _current;
        }

        private static async Task ListenAsync()
        {
            while (true)
            {
                var pipe = new NamedPipeServerStream(ActivitiesCommunicator.PipeServerName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                CommunicatorMessage? message;
                try
                {
                    await pipe.WaitForConnectionAsync();
                    var line = await new StreamReader(pipe, leaveOpen: true).ReadLineAsync();
                    message = line == null ? null : JsonSerializer.Deserialize<CommunicatorMessage>(line);
                }
                catch (Exception e) when (e is IOException or JsonException)
                {
                    await pipe.DisposeAsync();
                    continue;
                }

                if (message == null || _current is not { } server)
                {
                    await pipe.DisposeAsync();
                    continue;
                }

                await server.ReceiveAsync(pipe, message);
            }
        }
    }
}
