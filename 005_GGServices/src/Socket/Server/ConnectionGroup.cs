namespace GG.Services.Socket.Server;

/// <summary>
/// The groups of websocket connections: sub-app and back-end processes (Service) and the UI
/// clients (Frontend). All is valid only when sending.
/// </summary>
public enum ConnectionGroup
{
    All,
    Service,
    Frontend,
}
