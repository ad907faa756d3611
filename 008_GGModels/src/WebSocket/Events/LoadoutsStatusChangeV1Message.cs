/*
 * Builds the loadouts status-change V1 event, with the given LoadoutStatusV1 as the data as it is.
 */
using GG.Models.Loadouts;

namespace GG.Models.WebSocket.Events;

public static class LoadoutsStatusChangeV1Message
{
    public static readonly string s_loadoutsStatusChangeV1 = "EVENT_LOADOUTS_STATUS_CHANGE_V1";

    public static WebSocketEvent Build(LoadoutStatusV1 status)
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsStatusChangeV1,
            Data = status
        };
    }
}
