/*
 * Builds the WebSocket event announcing that a named sub app is starting; the payload has the same
 * shape as the shutdown event, and only the event name differs.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppStartingMessage
{
    public static readonly string s_subAppStarting = "EVENT_SUB_APP_STARTING";
    
    public static WebSocketEvent Build(string subAppName)
    {
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;

        return new WebSocketEvent
        {
            Event = s_subAppStarting,
            Data = data,
        };
    }
}
