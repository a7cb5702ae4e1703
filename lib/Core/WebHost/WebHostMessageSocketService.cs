/*
 * StartListener binds an HttpListener to a free loopback port, and AcceptAsync hands every
 * incoming request to HandleAsync on its own task. A WebSocket request becomes a Connection that
 * ServeBrowserAsync keeps in _connections while it feeds each received message to TakeReply.
 * SendMessageAndWaitSourceAsync picks a connection, registers a PendingRequest in _pending under a
 * new id, sends the request and awaits the reply that TakeReply completes. _connections is guarded
 * by a lock on itself and _pending is a concurrent map. Dispose cancels _stopping, which ends
 * every loop and fails the requests still waiting.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using EvvivioRpa.Helpers.Pipes.Services.Exceptions;
using JsonObject = Evvivio.Common.JsonServices.JsonObject;

namespace EvvivioRpa.Helpers.Pipes.Services
{
    /// <summary>
    /// The robot's end of the link to the suite's browser extension: a small HTTP server on
    /// 127.0.0.1, on a free port. The port is the instance id that the launch payload carries; the
    /// extension connects back to <c>ws://127.0.0.1:{port}/</c> with a WebSocket, and a launched
    /// browser first opens the spinner page, served at <c>/spinner</c>.
    /// </summary>
    /// <remarks>
    /// Each request goes out as one text message <c>{"requestId":n,"request":{...}}</c> and the
    /// extension answers with <c>{"requestId":n,"reply":{...}}</c>, in any order; the reply object
    /// (with its <c>message</c>, <c>tabId</c> and <c>version</c> members) is what the caller gets.
    /// Requests go to the browser that connected last and is still connected; with none, a request
    /// waits up to ten seconds for one, then fails with <see cref="WebHostConnectException"/>, as
    /// do the requests a browser had not answered when its connection closed.
    /// </remarks>
    public sealed class WebHostMessageSocketService : IWebHostMessageService, IDisposable
    {
        /// <summary>
        /// The limit covers the whole wait for a browser, counted from the request, not from each
        /// poll.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        private const string SpinnerPage =
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Evvivio</title><style>" +
            "body{display:flex;align-items:center;justify-content:center;height:100vh;margin:0;font-family:sans-serif;color:#555}" +
            ".spinner{width:40px;height:40px;margin-right:16px;border:4px solid #ddd;border-top-color:#2a7ae2;border-radius:50%;animation:spin 1s linear infinite}" +
            "@keyframes spin{to{transform:rotate(360deg)}}</style></head>" +
            "<body><div class=\"spinner\"></div><div>Connecting to the robot…</div></body></html>";

        private readonly HttpListener _listener;
        private readonly int _port;
        /// <summary>
        /// Cancelled once, by Dispose. It ends the accept loop and every receive loop, and it makes
        /// new requests fail.
        /// </summary>
        private readonly CancellationTokenSource _stopping = new();
        /// <summary>
        /// Every access locks the list itself. The list can hold closed sockets until their receive
        /// loop ends or ManualReset prunes them.
        /// </summary>
        private readonly List<Connection> _connections = [];
        /// <summary>
        /// An entry lives from before the send until the caller's await ends, so a reply that
        /// arrives early still finds its request.
        /// </summary>
        private readonly ConcurrentDictionary<long, PendingRequest> _pending = new();
        /// <summary>
        /// Incremented with Interlocked, so concurrent requests never share an id; the first id is
        /// 1.
        /// </summary>
        private long _lastRequestId;

        /// <summary>Starts listening at once, on a free port of 127.0.0.1.</summary>
        public WebHostMessageSocketService()
        {
            (_listener, _port) = StartListener();
            // The accept loop runs in the background without being awaited, and only Dispose ends
            // it.
            _ = Task.Run(AcceptAsync);
        }

        public string DefaultSpinner => $"http://127.0.0.1:{_port}/spinner";

        /// <summary>Whether a browser is connected now.</summary>
        public bool IsConnected
        {
            get
            {
                lock (_connections)
                {
                    // Only the Open state counts, so a socket in the middle of closing is treated
                    // as not connected.
                    return _connections.Any(c => c.Socket.State == WebSocketState.Open);
                }
            }
        }

        public string GetInstanceId() => _port.ToString(CultureInfo.InvariantCulture);

        public async Task<JsonObject> SendMessageAndWaitAsync(string message, CancellationToken cancellationToken)
            => JsonObject.Parse(await SendMessageAndWaitSourceAsync(message, cancellationToken).ConfigureAwait(false));

        public async Task<string> SendMessageAndWaitSourceAsync(string message, CancellationToken cancellationToken)
        {
            // After Dispose every new request fails at once.
            ObjectDisposedException.ThrowIf(_stopping.IsCancellationRequested, this);

            var connection = await WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
            // The id is taken only once a connection has been found, so a wait that times out uses
            // no id.
            var requestId = Interlocked.Increment(ref _lastRequestId);
            var pending = new PendingRequest(connection);
            // The request is registered before sending because the reply can come back before
            // SendAsync returns.
            _pending[requestId] = pending;
            try
            {
                // The caller's message is parsed and embedded as JSON, so invalid text throws
                // before anything is sent. With id 3, {"cmd":"x"} goes out as
                // {"requestId":3,"request":{"cmd":"x"}}.
                var envelope = new System.Text.Json.Nodes.JsonObject
                {
                    ["requestId"] = requestId,
                    ["request"] = JsonNode.Parse(message)
                };
                try
                {
                    await connection.SendAsync(envelope.ToJsonString(), cancellationToken).ConfigureAwait(false);
                }
                catch (WebSocketException ex)
                {
                    // The socket error is wrapped so that callers see the same exception type as
                    // when no browser is connected.
                    throw new WebHostConnectException("The browser's connection closed.", ex);
                }

                // Cancelling the caller's token cancels only this wait, and the registration ends
                // with the await. A reply that arrives later is dropped because the entry is gone
                // by then.
                using (cancellationToken.Register(() => pending.Reply.TrySetCanceled(cancellationToken)))
                {
                    return await pending.Reply.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // This runs on every outcome, so _pending holds only requests that are still being
                // awaited.
                _pending.TryRemove(requestId, out _);
            }
        }

        /// <summary>
        /// Prunes closed connections right away; their receive loops would also remove them when
        /// they end.
        /// </summary>
        public void ManualReset()
        {
            lock (_connections)
            {
                _connections.RemoveAll(c => c.Socket.State != WebSocketState.Open);
            }
        }

        public void Dispose()
        {
            // A second call returns at once.
            if (_stopping.IsCancellationRequested)
            {
                return;
            }

            _stopping.Cancel();
            // Closing the listener makes the pending GetContextAsync throw, and AcceptAsync ends
            // quietly because _stopping is already cancelled.
            _listener.Close();
            lock (_connections)
            {
                foreach (var connection in _connections)
                {
                    // Aborting a socket makes its ReceiveAsync throw, so each ServeBrowserAsync
                    // fails its own requests and disposes its socket.
                    connection.Socket.Abort();
                }
            }

            // Every request still waiting fails, whatever connection it used; TrySetException
            // leaves requests that have already finished untouched.
            foreach (var pending in _pending.Values)
            {
                pending.Reply.TrySetException(new WebHostConnectException("The browser link has been closed."));
            }
        }

        /// <summary>
        /// HttpListener takes no port 0, so a free port is found first; another program may take it
        /// in between, hence a few tries.
        /// </summary>
        private static (HttpListener listener, int port) StartListener()
        {
            // A TcpListener on port 0 gets a free loopback port from the OS and then releases it
            // before HttpListener binds to that port. The first four failures retry with a new
            // port, and the fifth propagates.
            for (var attempt = 1; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    listener.Start();
                    return (listener, port);
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                    listener.Close();
                }
            }
        }

        private async Task AcceptAsync()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                // Each request is handled on its own task, so a long-lived WebSocket never holds
                // up accepting the next request.
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                if (context.Request.IsWebSocketRequest)
                {
                    var socketContext = await context.AcceptWebSocketAsync(subProtocol: null).ConfigureAwait(false);
                    // Awaiting here keeps the handler running for the whole life of the
                    // connection.
                    await ServeBrowserAsync(new Connection(socketContext.WebSocket)).ConfigureAwait(false);
                    return;
                }

                // Any HTTP method on /spinner gets the page, and every other path gets a
                // plain-text 404.
                var found = context.Request.Url?.AbsolutePath == "/spinner";
                var body = Encoding.UTF8.GetBytes(found ? SpinnerPage : "Not found");
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.ContentType = found ? "text/html; charset=utf-8" : "text/plain";
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body).ConfigureAwait(false);
                context.Response.Close();
            }
            catch (Exception) when (_stopping.IsCancellationRequested)
            {
            }
            catch (Exception ex) when (ex is HttpListenerException or WebSocketException or IOException)
            {
                // A client that went away halfway; nothing waits on it.
            }
        }

        private async Task ServeBrowserAsync(Connection connection)
        {
            lock (_connections)
            {
                // The connection is added before the first receive, so a request polling in
                // WaitForConnectionAsync can pick it up at once.
                _connections.Add(connection);
            }

            try
            {
                // The loop runs until the browser closes (null), the socket fails or Dispose
                // cancels.
                while (await connection.ReceiveAsync(_stopping.Token).ConfigureAwait(false) is { } text)
                {
                    TakeReply(text);
                }
            }
            catch (Exception ex) when (ex is WebSocketException or OperationCanceledException or IOException)
            {
            }
            finally
            {
                lock (_connections)
                {
                    _connections.Remove(connection);
                }

                // Only requests sent over this connection fail; requests on other browsers keep
                // waiting.
                foreach (var pending in _pending.Values.Where(p => p.Connection == connection))
                {
                    pending.Reply.TrySetException(new WebHostConnectException("The browser closed its connection before it answered."));
                }

                connection.Socket.Dispose();
            }
        }

        /// <summary>Hands a reply to the request it answers; a reply nobody waits for any more is dropped.</summary>
        private void TakeReply(string text)
        {
            try
            {
                using var document = JsonDocument.Parse(text);
                var root = document.RootElement;
                // Only an object with an integer requestId and a reply member, for a request that
                // is still pending, is accepted, and the reply is passed on as raw JSON text.
                // {"requestId":3,"reply":{"message":"ok"}} completes request 3 with
                // {"message":"ok"}.
                if (root.ValueKind == JsonValueKind.Object &&
                    root.TryGetProperty("requestId", out var requestId) &&
                    requestId.TryGetInt64(out var id) &&
                    root.TryGetProperty("reply", out var reply) &&
                    _pending.TryGetValue(id, out var pending))
                {
                    // A second reply for the same id, or a reply after cancellation, is ignored by
                    // TrySetResult.
                    pending.Reply.TrySetResult(reply.GetRawText());
                }
            }
            catch (JsonException)
            {
                // Not a reply; the link carries nothing else.
            }
        }

        private async Task<Connection> WaitForConnectionAsync(CancellationToken cancellationToken)
        {
            // The wait is linked to the caller's token and to Dispose, with the ten-second limit
            // on top.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stopping.Token);
            timeout.CancelAfter(ConnectTimeout);
            while (true)
            {
                lock (_connections)
                {
                    // LastOrDefault prefers the browser that connected most recently.
                    var connection = _connections.LastOrDefault(c => c.Socket.State == WebSocketState.Open);
                    if (connection is not null)
                    {
                        return connection;
                    }
                }

                try
                {
                    // Polls every 50 ms.
                    await Task.Delay(50, timeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new WebHostConnectException("No browser with the extension is connected.");
                }
            }
        }

        private sealed record PendingRequest(Connection Connection)
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the caller's continuation off the receive loop
            /// that completes it, so one slow caller can't hold up the browser's other replies.
            /// </summary>
            public TaskCompletionSource<string> Reply { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>One browser's WebSocket; a WebSocket takes one send at a time.</summary>
        private sealed class Connection(WebSocket socket)
        {
            /// <summary>
            /// Lets only one SendAsync at a time run on the socket when several requests share it.
            /// </summary>
            private readonly SemaphoreSlim _sending = new(1, 1);

            public WebSocket Socket { get; } = socket;

            public async Task SendAsync(string text, CancellationToken cancellationToken)
            {
                await _sending.WaitAsync(cancellationToken).ConfigureAwait(false);
                try
                {
                    await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    _sending.Release();
                }
            }

            /// <summary>The next text message, or null once the browser closes the connection.</summary>
            public async Task<string?> ReceiveAsync(CancellationToken cancellationToken)
            {
                // A message larger than the buffer arrives in parts, which are gathered in the
                // stream until EndOfMessage.
                var buffer = new byte[16 * 1024];
                using var message = new MemoryStream();
                while (true)
                {
                    var result = await Socket.ReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // Answering the browser's close frame completes the closing handshake
                        // before the end of the link is reported.
                        await Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancellationToken).ConfigureAwait(false);
                        return null;
                    }

                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        // GetBuffer avoids a copy, and only the written Length is decoded because
                        // the buffer may be larger. Binary messages are also decoded as UTF-8
                        // text.
                        return Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    }
                }
            }
        }
    }
}
