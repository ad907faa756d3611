/*
 * Opens a client WebSocket to a fixed URI, accepting the server only if it presents one exact
 * certificate. Once the socket is open, it hands it to a WebSocketConnection that does the sending
 * and receiving. Connect must run before SendText does anything, because sends go through that
 * connection. Received messages are re-raised through this client's own ReceiveEvent.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using GG.Services.Socket.Adapters;
using SteelSeries.GG.Logging;

namespace GG.Services.Socket.Client;

public class WebSocketClient : IWebSocketClient
{
  private readonly IServiceProvider _services;
  private readonly ILogger _logger;
  private readonly Uri _uri;
  private readonly X509Certificate2 _certificate;
  private readonly TaskCompletionSource _taskCompletion;
  private readonly IConnectableWebSocket _webSocket;

  private IWebSocketConnection _connection;
  private bool _disposed = false;
  public event EventHandler<string> ReceiveEvent;

  public WebSocketClient(
      Uri uri,
      string certificatePem,
      TaskCompletionSource taskCompletion,
      IServiceProvider services,
      ILogger logger,
      IConnectableWebSocket webSocket = null)
  {
    ArgumentNullException.ThrowIfNull(uri);
    ArgumentNullException.ThrowIfNull(certificatePem);
    ArgumentNullException.ThrowIfNull(taskCompletion);
    ArgumentNullException.ThrowIfNull(services);
    ArgumentNullException.ThrowIfNull(logger);

    _uri = uri;

    _certificate = X509Certificate2.CreateFromPem(certificatePem);
    _taskCompletion = taskCompletion;
    _services = services;
    _logger = logger;
    // When a socket is supplied it is used as is, and the certificate check below is not installed
    // on it.
    _webSocket = webSocket ?? new ConnectableWebSocketAdapter(new ClientWebSocket
    {
      Options =
            {
                RemoteCertificateValidationCallback = (object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
                {
                    // The server certificate is accepted when there are no policy errors or only
                    // chain errors, and then only if its raw bytes equal the certificate parsed
                    // from certificatePem. A name mismatch or any combination of errors is
                    // rejected.
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                    {
                        if (certificate != null && _certificate.RawData.AsSpan().SequenceEqual(certificate.GetRawCertData()))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
    });
  }

  public void Connect()
  {
    _logger.Debug($"connecting web socket client: uri: {_uri}");
    // Blocks until the handshake finishes; a failed connect throws, wrapped in an
    // AggregateException, and no connection object is created.
    _webSocket.ConnectAsync(_uri, CancellationToken.None).Wait();

    // ActivatorUtilities takes the socket and completion source from this argument list and
    // resolves the connection's remaining constructor parameters from the service provider.
    _connection = ActivatorUtilities.CreateInstance<WebSocketConnection>(
        _services,
        [_webSocket, _taskCompletion]);
    _connection.ReceiveEvent += (sender, message) => ReceiveEvent?.Invoke(sender, message);
  }

  public void Close()
  {
    try
    {
      // Wait wraps task exceptions in an AggregateException, so the premature-close error is
      // ignored whether it arrives directly or wrapped; any other error propagates to the caller.
      _webSocket?.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
    }
    catch (WebSocketException e) when (e.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely)
    {
    }
    catch (AggregateException ae) when (ae.InnerExceptions.OfType<WebSocketException>().Any(e => e.WebSocketErrorCode == WebSocketError.ConnectionClosedPrematurely))
    {
    }
  }

  public void SendText(byte[] buffer, bool endOfMessage)
  {
    _connection?.SendText(buffer, endOfMessage);
  }

  // Dispose pattern
  protected virtual void Dispose(bool disposing)
  {
    if (!_disposed)
    {
      if (disposing)
      {
        _webSocket?.Dispose();
        _connection?.Dispose();
      }
      _disposed = true;
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
