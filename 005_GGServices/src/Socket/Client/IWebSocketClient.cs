/*
 * Declares a client socket that connects, closes, sends text frames and raises ReceiveEvent with
 * strings.
 */
namespace GG.Services.Socket.Client;

public interface IWebSocketClient : IDisposable
{
    event EventHandler<string> ReceiveEvent;

    void Connect();

    void Close();

    void SendText(byte[] buffer, bool endOfMessage);
}
