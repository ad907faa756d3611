namespace GG.Models.WebSocket.Events;

public static class SubAppDisableMessage
{
    public static readonly string s_subAppDisable = "EVENT_SUB_APP_DISABLE";

    public static WebSocketEvent Build(string subAppName)
    {
        // The same single subAppName key as the other sub-app events.
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;

        return new WebSocketEvent
        {
            Event = s_subAppDisable,
            Data = data
        };
    }
}
