/*
 * Wraps a Loadout directly as the event data under the loadout-modified V1 name, without a
 * versioned envelope record.
 */
using GG.Models.Loadouts;

namespace GG.Models.WebSocket.Events;

public static class LoadoutsLoadoutModifiedV1Message
{
    public static readonly string s_loadoutsLoadoutModifiedV1 = "EVENT_LOADOUTS_LOADOUT_MODIFIED_V1";

    public static WebSocketEvent Build(Loadout loadout)
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsLoadoutModifiedV1,
            Data = loadout
        };
    }
}
