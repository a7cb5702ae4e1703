/*
 * Streams user events caught in the browser to readers through a channel. Start resets the host
 * message service, creates an unbounded channel and a cancellation source, and runs a background
 * loop. That loop tells the host to start catching, then polls it every 100 ms and writes each
 * parsed event to the channel. Stop and Dispose cancel the loop and complete the channel, and the
 * loop's finally block then tells the host to stop catching.
 */
using Activities.Web.Core.HostExchangeData;
using Evvivio.Common.Extensions;
using EvvivioRpa.Helpers.Pipes.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Text.Json;
using Web.Core;
using Web.Core.Browsers.Chromium;

namespace Activities.Web.Core.EventCatcher;

internal sealed class CoreBrowserElementSelector : IElementSelector
{
    /// <summary>
    /// Timeout in milliseconds given to the start, poll and stop messages alike.
    /// </summary>
    private const int DefaultTimeout = 1000;
    

    /// <summary>
    /// Resolved from the Splat locator when the selector is constructed, and used for every host
    /// message.
    /// </summary>
    private readonly IWebHostMessageService _webHostMessageService = Splat.Locator.Current.GetRequiredService<IWebHostMessageService>();
    private Channel<CatchEventArgs> _channel;
    private CancellationTokenSource _clientCancellationTokenSource;
    private bool _disposed;

    /// <summary>
    /// Throws ObjectDisposedException after Dispose and InvalidOperationException before the first
    /// Start.
    /// </summary>
    public ChannelReader<CatchEventArgs> Events
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _channel?.Reader ?? throw new InvalidOperationException("Selector has not been started.");
        }
    }

    public void Start(bool calledFromRecorder, BrowserType browserType)
    {
        // The host service is reset before the disposed check, so the reset happens even when this
        // call then throws ObjectDisposedException.
        _webHostMessageService.ManualReset();
        
        ObjectDisposedException.ThrowIf(_disposed, this);

        // The channel is unbounded and allows several readers and writers, so the poll loop never
        // waits for a slow reader before writing an event.
        var channelOptions = new UnboundedChannelOptions
        {
            SingleReader = false,
            SingleWriter = false
        };

        _channel = Channel.CreateUnbounded<CatchEventArgs>(channelOptions);
        _clientCancellationTokenSource = new CancellationTokenSource();

        try
        {
            CancellationToken cancellationToken = _clientCancellationTokenSource.Token;

            // The loop is not awaited; its failures reach readers only through the channel, which
            // is completed with the exception.
            Task.Run(
                () => RunClientAsync(_channel.Writer, _webHostMessageService.GetInstanceId(), calledFromRecorder, cancellationToken),
                cancellationToken);
        }
        catch (Exception ex)
        {
            // If scheduling the loop throws, readers see the channel completed with that error,
            // the source is cancelled and released, and the exception is rethrown.
            _channel.Writer.TryComplete(ex);
            _clientCancellationTokenSource.Cancel();
            _clientCancellationTokenSource.Dispose();
            throw;
        }
    }
    
    public void Stop()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Cancelling ends the poll loop, whose finally block sends the stop message. Completing
        // the writer lets readers finish once queued events are drained.
        _clientCancellationTokenSource?.Cancel();
        _channel?.Writer.TryComplete();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Dispose cancels the token first, so the loop ends and the host is told to stop.
        _clientCancellationTokenSource?.Cancel();
        _clientCancellationTokenSource?.Dispose();
        _channel?.Writer.TryComplete();
        // From here on, Events, Start and Stop throw ObjectDisposedException, and a second Dispose
        // returns at once.
        _disposed = true;
    }

    private async Task RunClientAsync(
        ChannelWriter<CatchEventArgs> writer,
        string pipeName,
        bool calledFromRecorder,
        CancellationToken cancellationToken)
    {
        try
        {
            var startEventCatcherJs = new StartEventCatcherFunction(pipeName, tabId: 0, DefaultTimeout)
            {
                CalledFromRecorder = calledFromRecorder
            };
            // The start message is awaited before polling begins, so a failure here completes the
            // channel with the error before any event is read.
            await _webHostMessageService.SendMessageAndWaitAsync(startEventCatcherJs.ToJsonString(), cancellationToken);
            
            while (true)
            {
                var checkingForEventJs  = new CheckForEventFunction(pipeName, 0, DefaultTimeout)
                {
                    LCtrlPressed = ChromiumEventCatcher.LCtrlPressed
                };
                // LCtrlPressed is read from ChromiumEventCatcher on every poll, so each request
                // carries its current value.
                var message = await _webHostMessageService.SendMessageAndWaitSourceAsync(checkingForEventJs.ToJsonString(), cancellationToken);

                using JsonDocument document = JsonDocument.Parse(message);
                JsonElement root = document.RootElement;

                // An event is written only when the message is a non-empty object whose eventType
                // parses as an EventType; any other shape counts as no event. Because TryGetString
                // returns numbers as raw text, eventType may arrive as a name or as a number.
                if (root.ValueKind == JsonValueKind.Object &&
                    root.TryGetProperty("message", out JsonElement response) &&
                    response.ValueKind == JsonValueKind.Object &&
                    response.EnumerateObject().Any() &&
                    Enum.TryParse<EventType>(TryGetString(response, "eventType"), out EventType eventType))
                {
                    // FullHTML falls back to an empty string. The other fields stay null when
                    // absent or when they are neither a string nor a number.
                    var args = new CatchEventArgs(eventType)
                    {
                        URL = TryGetString(response, "url"),
                        ElementId = TryGetString(response, "elementId"),
                        ElementClass = TryGetString(response, "elementClass"),
                        ElementName = TryGetString(response, "elementName"),
                        FullHTML = TryGetString(response, "fullHtml") ?? string.Empty,
                        XPathToElement = TryGetString(response, "xPathToElement"),
                        AbsoluteXPathToElement = TryGetString(response, "absoluteXPathToElement"),
                        Keys = TryGetString(response, "keys")
                    };

                    await writer.WriteAsync(args, cancellationToken);
                }

                // A cancellable 100 ms pause between polls; cancellation here or in any awaited
                // call ends the loop by exception.
                await Task.Delay(100, cancellationToken);
            }
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Only failures not caused by cancellation complete the writer with the error; a
            // cancelled loop leaves completion to Stop or Dispose.
            writer.TryComplete(ex);
        }
        finally
        {
            var stopEventCatcherJs = new StopEventCatcherFunction(pipeName, tabId: 0, DefaultTimeout)
            {
                CalledFromRecorder = calledFromRecorder
            };
            // CancellationToken.None lets the stop message go out even though the loop's token is
            // already cancelled.
            await _webHostMessageService.SendMessageAndWaitSourceAsync(stopEventCatcherJs.ToJsonString(), CancellationToken.None);
        }
    }

    /// <summary>
    /// Returns strings as they are and numbers as their raw JSON text, so 42 becomes "42"; a
    /// missing property or any other kind gives null.
    /// </summary>
    private static string TryGetString(JsonElement element, string propertyName)
    {
        if (element.TryGetProperty(propertyName, out JsonElement value))
        {
            if (value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }

            if (value.ValueKind == JsonValueKind.Number)
            {
                return value.GetRawText();
            }
        }

        return null;
    }
}
