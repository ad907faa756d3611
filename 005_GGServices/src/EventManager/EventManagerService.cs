using GG.Models.Eventing;
using GG.Models.WebSocket;
using GG.Services.Socket.Server;

namespace GG.Services.EventManager
{
    /// <summary>
    /// The event bus over the websocket connections: a message sent here goes to its group's clients
    /// and raises MessageSent; a message a client sends is sent on to every other client the same way,
    /// so the services see it too (its Data is then a JsonElement).
    /// </summary>
    public class EventManagerService : IEventManagerService
    {
        private readonly IWebSocketConnectionManager _connectionManager;

        public event EventHandler<EventMessageSentEventArgs>? MessageSent;

        public EventManagerService(IWebSocketConnectionManager connectionManager)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _connectionManager.RegisterReceiveDelegate(ConnectionGroup.Service, string.Empty, OnMessageReceived);
            _connectionManager.RegisterReceiveDelegate(ConnectionGroup.Frontend, string.Empty, OnMessageReceived);
        }

        public void SendMessage(EventMessage message, ConnectionGroup connectionGroup, Guid skipClient = default)
        {
            var webSocketEvent = message as WebSocketEvent ?? new WebSocketEvent { Event = message.Event, Data = message.Data };
            _connectionManager.SendMessage(webSocketEvent, connectionGroup, skipClient);
            MessageSent?.Invoke(this, new EventMessageSentEventArgs(webSocketEvent));
        }

        private void OnMessageReceived(object? sender, Guid id, string eventName, WebSocketEvent message)
        {
            SendMessage(message, ConnectionGroup.All, id);
        }
    }
}
