/*
 * Builds the WebSocket event announcing that a named sub app has shut down; the payload carries
 * only subAppName.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppShutdownMessage
{
    public static readonly string s_subAppShutdown = "EVENT_SUB_APP_SHUTDOWN";

    public static WebSocketEvent Build(string subAppName)
    {
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;

        return new WebSocketEvent
        {
            Event = s_subAppShutdown,
            Data = data
        };
    }
}
