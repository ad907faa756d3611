/*
 * Builds the presets-updated event, passing the given PresetListV1 through unchanged as its data.
 */
using GG.Models.Loadouts;

namespace GG.Models.WebSocket.Events;

public static class LoadoutsPresetsUpdatedV1Message
{
    public static readonly string s_loadoutsPresetsUpdated = "EVENT_LOADOUTS_PRESETS_UPDATED";

    public static WebSocketEvent Build(PresetListV1 presetList)
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsPresetsUpdated,
            Data = presetList
        };
    }
}
