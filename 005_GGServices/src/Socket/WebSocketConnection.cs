/*
 * Wraps one IWebSocket. A background loop gathers frames and raises ReceiveEvent with each
 * complete text message decoded as UTF-8. Sends are serialized by a one-slot semaphore and block
 * the caller until the frame is out. Both paths share one cancellation token, which Dispose
 * cancels.
 */
using System.Net.WebSockets;
using System.Text;
using GG.Services.Socket.Adapters;
using SteelSeries.GG.Logging;

namespace GG.Services.Socket;

/// <summary>
/// Reads the socket until it closes, raising ReceiveEvent with each whole text message, and sends
/// text frames one at a time. Reading starts when the first handler is added, so no message is
/// lost before it; the completion source is completed when the socket closes.
/// </summary>
public sealed class WebSocketConnection : IWebSocketConnection
{
    private readonly IWebSocket _webSocket;
    private readonly TaskCompletionSource _taskCompletion;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly CancellationTokenSource _cancellation = new();

    private EventHandler<string>? _receiveEvent;
    /// <summary>
    /// 0 until the first handler is added, then 1 for good; Interlocked.Exchange lets only one add
    /// start the loop even when handlers are added from several threads at once.
    /// </summary>
    private int _receiving;

    public event EventHandler<string>? ReceiveEvent
    {
        add
        {
            _receiveEvent += value;
            if (Interlocked.Exchange(ref _receiving, 1) == 0)
            {
                _ = Task.Run(ReceiveLoop);
            }
        }
        remove => _receiveEvent -= value;
    }

    public WebSocketConnection(IWebSocket webSocket, TaskCompletionSource taskCompletion, ILogger logger)
    {
        _webSocket = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
        _taskCompletion = taskCompletion ?? throw new ArgumentNullException(nameof(taskCompletion));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void SendText(byte[] buffer, bool endOfMessage)
    {
        // The blocking wait keeps frames from concurrent senders from interleaving, since a
        // WebSocket allows only one outstanding send at a time.
        _sendLock.Wait();
        try
        {
            _webSocket.SendAsync(buffer, WebSocketMessageType.Text, endOfMessage, _cancellation.Token).GetAwaiter().GetResult();
        }
        finally
        {
            _sendLock.Release();
        }
    }

    private async Task ReceiveLoop()
    {
        // Each receive yields at most 4096 bytes. For example, a 10000-byte message takes at least
        // three receives, collected in message until EndOfMessage.
        var buffer = new byte[4096];
        using var message = new MemoryStream();
        try
        {
            while (_webSocket.State == WebSocketState.Open)
            {
                var result = await _webSocket.ReceiveAsync(buffer, _cancellation.Token).ConfigureAwait(false);
                // The peer's close is answered with our own close frame, and the loop ends without
                // raising any partial message.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                    break;
                }

                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }

                // Binary messages are collected like text ones but dropped here, and the stream is
                // still reset below.
                if (result.MessageType == WebSocketMessageType.Text)
                {
                    // GetBuffer avoids a copy; only the first Length bytes are valid, as the
                    // underlying array can be larger.
                    _receiveEvent?.Invoke(this, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                }
                // Resets for the next message while keeping the stream's capacity.
                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
        {
            // An aborted socket, cancellation from Dispose or a disposed socket are expected
            // endings and only logged at debug level; any other exception still passes through
            // finally.
            _logger.Debug($"websocket connection ended: {e.Message}");
        }
        finally
        {
            // TrySetResult does not throw if the caller's completion source is already completed.
            _taskCompletion.TrySetResult();
        }
    }

    public void Dispose()
    {
        // Cancelling first wakes a pending receive or send before the token source and lock are
        // disposed.
        _cancellation.Cancel();
        _cancellation.Dispose();
        _sendLock.Dispose();
    }
}
