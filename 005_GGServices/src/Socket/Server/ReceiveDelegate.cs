using GG.Models.WebSocket;

namespace GG.Services.Socket.Server;

/// <summary>
/// A handler for a message received from connection id; sender is null for a forwarded message.
/// </summary>
public delegate void ReceiveDelegate(object? sender, Guid id, string eventName, WebSocketEvent message);
