/*
 * Keeps open WebSocket connections in two groups, service and frontend, keyed by id, and routes
 * traffic in both directions. Outgoing events are serialized once and written to every connection
 * of the chosen group, or of both groups. Incoming JSON from a connection is parsed into an event
 * and passed to the delegates registered for that group and event name. Delegates registered under
 * the empty name receive every event of their group. ForwardMessage can also inject events without
 * a socket.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using GG.Models.WebSocket;
using SteelSeries.GG.Logging;

namespace GG.Services.Socket.Server;

public class WebSocketConnectionManager : IWebSocketConnectionManager
{
  private readonly ILogger _logger;
  private readonly ConcurrentDictionary<Guid, IWebSocketConnection> _serviceConnections = new();
  private readonly ConcurrentDictionary<Guid, IWebSocketConnection> _frontendConnections = new();

  private readonly ConcurrentDictionary<string, ConcurrentBag<ReceiveDelegate>> _serviceReceiveDelegates = new();
  private readonly ConcurrentDictionary<string, ConcurrentBag<ReceiveDelegate>> _frontendReceiveDelegates = new();

  public WebSocketConnectionManager(ILogger logger)
  {
    ArgumentNullException.ThrowIfNull(logger);
    _logger = logger;
  }

  /// <summary>
  /// Only Service and Frontend are valid here; All throws before anything is stored or subscribed.
  /// The group and id captured here tag every message this connection later raises.
  /// </summary>
  public void AddConnection(Guid id, IWebSocketConnection connection, ConnectionGroup connectionGroup)
  {
    switch (connectionGroup)
    {
      case ConnectionGroup.Service:
        _serviceConnections.TryAdd(id, connection);
        break;
      case ConnectionGroup.Frontend:
        _frontendConnections.TryAdd(id, connection);
        break;
      default:
        throw new ArgumentException("connection group cannot be `All`");
    }

    connection.ReceiveEvent += (sender, message) => ReceiveEvent(sender, connectionGroup, id, message);
  }

  /// <summary>
  /// Removal tries both groups, so the caller does not need to know which group the id was added
  /// under.
  /// </summary>
  public void RemoveConnection(Guid id)
  {
    _serviceConnections.TryRemove(id, out _);
    _frontendConnections.TryRemove(id, out _);
  }

  /// <summary>
  /// The default skipClient is Guid.Empty, which excludes nobody unless a connection was added
  /// under that id.
  /// </summary>
  public void SendMessage(WebSocketEvent message, ConnectionGroup connectionGroup, Guid skipClient = default)
  {
    // A single try covers both loops, so an exception from any send is logged and the remaining
    // sends in that call are skipped.
    try
    {
      var jsonMessage = JsonSerializer.Serialize(message);
      var buffer = Encoding.UTF8.GetBytes(jsonMessage);

      if (connectionGroup == ConnectionGroup.Service || connectionGroup == ConnectionGroup.All)
      {
        foreach (var connection in _serviceConnections)
        {
          if (connection.Key != skipClient)
          {
            connection.Value.SendText(buffer, endOfMessage: true);
          }
        }
      }

      if (connectionGroup == ConnectionGroup.Frontend || connectionGroup == ConnectionGroup.All)
      {
        foreach (var connection in _frontendConnections)
        {
          if (connection.Key != skipClient)
          {
            connection.Value.SendText(buffer, endOfMessage: true);
          }
        }
      }
    }
    catch (Exception e)
    {
      _logger.Error("Unable to send message: " + message.Event + ". Error: " + e.Message);
    }
  }

  private void ReceiveEvent(object sender, ConnectionGroup connectionGroup, Guid id, string message)
  {
    try
    {
      // A payload of the JSON literal null deserializes to null and is turned into a
      // JsonException, so it is logged like malformed input. Exceptions thrown by the delegates
      // are not caught here.
      var eventMessage =
        (JsonSerializer.Deserialize<WebSocketEvent>(message)
          ?? throw new JsonException("websocket message doesn't match event schema"));

      DispatchReceiveDelegates(sender, connectionGroup, id, eventMessage);
    }
    catch (JsonException e)
    {
      _logger.Warning($"bad json payload from {id}: {e.Message}");
    }
  }

  public void ForwardMessage(Guid id, ConnectionGroup connectionGroup, WebSocketEvent message)
  {
    DispatchReceiveDelegates(null, connectionGroup, id, message);
  }

  private void DispatchReceiveDelegates(
    object sender,
    ConnectionGroup connectionGroup,
    Guid id,
    WebSocketEvent eventMessage)
  {
    var receiveDelegates = connectionGroup switch
    {
      ConnectionGroup.Service => _serviceReceiveDelegates,
      ConnectionGroup.Frontend => _frontendReceiveDelegates,
      _ => throw new ArgumentException("connection group cannot be `All`")
    };

    var eventName = eventMessage.Event;
    _logger.Debug($"event {eventName} from connection {id}");

    // Event-specific delegates run before catch-all ones. For an event named "update" with
    // delegates under "update" and under the empty name, both sets run, in that order. An event
    // with an empty name skips this block, so catch-all delegates run only once.
    if (eventName != string.Empty && receiveDelegates.TryGetValue(eventName, out var receiveDelegatesForEvent))
    {
      foreach (var receiveDelegate in receiveDelegatesForEvent)
      {
        receiveDelegate(sender, id, eventName, eventMessage);
      }
    }

    if (receiveDelegates.TryGetValue(string.Empty, out var receiveDelegatesForAllEvents))
    {
      foreach (var receiveDelegate in receiveDelegatesForAllEvents)
      {
        receiveDelegate(sender, id, eventName, eventMessage);
      }
    }
  }

  public void RegisterReceiveDelegate(ConnectionGroup connectionGroup, string eventName, ReceiveDelegate receiveDelegate)
  {
    var receiveDelegates = connectionGroup switch
    {
      ConnectionGroup.Service => _serviceReceiveDelegates,
      ConnectionGroup.Frontend => _frontendReceiveDelegates,
      _ => throw new ArgumentException("connection group cannot be `All`")
    };

    // TryAdd keeps an existing bag, so registrations for the same name accumulate; there is no
    // removal, and registering the same delegate twice makes it run twice.
    receiveDelegates.TryAdd(eventName, []);
    receiveDelegates[eventName].Add(receiveDelegate);
  }
}
