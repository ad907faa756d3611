/*
 * Puts the WebSocket members the connections use behind interfaces, so other implementations can
 * be supplied in place of a real socket.
 */
using System.Net.WebSockets;

namespace GG.Services.Socket.Adapters;

/// <summary>
/// The members of System.Net.WebSockets.WebSocket that the connections use.
/// </summary>
public interface IWebSocket : IDisposable
{
    WebSocketState State { get; }

    Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);

    Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken);

    Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);

    Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
}

/// <summary>
/// Adds ConnectAsync for a socket that opens its own connection to a given URI before the
/// IWebSocket members are used.
/// </summary>
public interface IConnectableWebSocket : IWebSocket
{
    Task ConnectAsync(Uri uri, CancellationToken cancellationToken);
}
