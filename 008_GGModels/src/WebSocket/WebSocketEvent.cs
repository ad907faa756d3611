using GG.Models.Eventing;

namespace GG.Models.WebSocket;

/// <summary>
/// An event as the builders of GG.Models.WebSocket.Events make it and the websocket carries it.
/// </summary>
public class WebSocketEvent : EventMessage
{
}
