namespace GG.Services.Socket;

/// <summary>
/// One open websocket: raises ReceiveEvent with each text message and sends text frames.
/// </summary>
public interface IWebSocketConnection : IDisposable
{
    event EventHandler<string> ReceiveEvent;

    void SendText(byte[] buffer, bool endOfMessage);
}
