/*
 * Declares a registry of connections keyed by Guid within groups. It sends a message to a group,
 * optionally skipping one client, and forwards a connection's message. It also routes received
 * events to delegates registered per group and event name.
 */
using GG.Models.WebSocket;

namespace GG.Services.Socket.Server;

public interface IWebSocketConnectionManager
{
    void AddConnection(Guid id, IWebSocketConnection connection, ConnectionGroup connectionGroup);

    void RemoveConnection(Guid id);

    void SendMessage(WebSocketEvent message, ConnectionGroup connectionGroup, Guid skipClient = default);

    void ForwardMessage(Guid id, ConnectionGroup connectionGroup, WebSocketEvent message);

    void RegisterReceiveDelegate(ConnectionGroup connectionGroup, string eventName, ReceiveDelegate receiveDelegate);
}
