/*
 * Builds a bare config-metadata-change event whose Data is null, so only the event name reaches
 * listeners.
 */
namespace GG.Models.WebSocket.Events;

public static class LoadoutsConfigMetadataChangeMessage
{
    public static readonly string s_loadoutsConfigMetadataChange = "EVENT_LOADOUTS_CONFIG_METADATA_CHANGE";

    public static WebSocketEvent Build()
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsConfigMetadataChange,
            Data = null
        };
    }
}
