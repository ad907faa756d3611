
/*
 * Builds a WebSocketEvent named EVENT_ENGINE_DEVICE_PRECONNECTION_COMPLETE whose Data is
 * explicitly null, so the event name is its only content.
 */
namespace GG.Models.WebSocket.Events;

public static class EngineDevicePreConnectionCompleteMessage
{
    public static readonly string s_engineDevicePreConnectionComplete = "EVENT_ENGINE_DEVICE_PRECONNECTION_COMPLETE";

    public static WebSocketEvent Build()
    {
        return new WebSocketEvent
        {
            Event = s_engineDevicePreConnectionComplete,
            Data = null
        };
    }
}
