/*
 * Puts a WebSocket behind the IWebSocket interface by forwarding state, send, receive and close
 * calls unchanged to the wrapped socket. The connectable variant adds ConnectAsync by keeping its
 * own typed reference to the same ClientWebSocket it passes to the base. The plain variant only
 * wraps a WebSocket without adding members.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.Socket.Adapters;

[ExcludeFromCodeCoverage]
public abstract class BaseWebSocketAdapter : IWebSocket, IDisposable
{
  private readonly WebSocket _client;

  protected BaseWebSocketAdapter(WebSocket client)
  {
    _client = client;
  }

  public WebSocketState State => _client.State;

  public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
  {
    return _client.CloseAsync(closeStatus, statusDescription, cancellationToken);
  }

  public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
  {
    return _client.SendAsync(buffer, messageType, endOfMessage, cancellationToken);
  }

  public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
  {
    return _client.ReceiveAsync(buffer, cancellationToken);
  }

  public Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
  {
    return _client.CloseOutputAsync(closeStatus, statusDescription, cancellationToken);
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Disposing the adapter disposes the wrapped socket, so the adapter owns it and the socket must
  /// not be used after the adapter is disposed.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      _client?.Dispose();
    }
  }
}

[ExcludeFromCodeCoverage]
public class ConnectableWebSocketAdapter : BaseWebSocketAdapter, IConnectableWebSocket
{
  // Delegate calls to the underlying ClientWebSocket

  private readonly ClientWebSocket _client;

  /// <summary>
  /// This field and the base field hold the same object; the typed copy exists because ConnectAsync
  /// is declared on ClientWebSocket and not on WebSocket.
  /// </summary>
  public ConnectableWebSocketAdapter(ClientWebSocket client) : base(client)
  {
    _client = client;
  }

  public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
  {
    return _client.ConnectAsync(uri, cancellationToken);
  }
}

[ExcludeFromCodeCoverage]
public class WebSocketAdapter : BaseWebSocketAdapter
{
  public WebSocketAdapter(WebSocket client) : base(client) { }
}
