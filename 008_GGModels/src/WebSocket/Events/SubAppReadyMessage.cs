/*
 * Builds the WebSocket event announcing that a named sub app is ready, sending its metadata along
 * with the name.
 */
using GG.Models.SubApps;

namespace GG.Models.WebSocket.Events;

public static class SubAppReadyMessage
{
    public static readonly string s_subAppReady = "EVENT_SUB_APP_READY";
    
    public static WebSocketEvent Build(string subAppName, SubAppMetadata metadata)
    {
        // The payload has no declared type; its member names are spelled in camelCase here so that
        // they match the keys of the typed events.
        dynamic data = new System.Dynamic.ExpandoObject();
        data.subAppName = subAppName;
        data.metadata = metadata;
        
        return new WebSocketEvent
        {
            Event = s_subAppReady,
            Data = data,
        };
    }
}
