/*
 * Builds a refresh-config-list event with null Data; the event name alone is the signal to
 * receivers.
 */
namespace GG.Models.WebSocket.Events;

public static class LoadoutsRefreshConfigListMessage
{
    public static readonly string s_loadoutsRefreshConfigList = "EVENT_LOADOUTS_REFRESH_CONFIG_LIST";

    public static WebSocketEvent Build()
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsRefreshConfigList,
            Data = null
        };
    }
}
