/*
 * Builds the loadout-modified event, whose payload is a version-1 record listing the affected
 * loadout ids.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class LoadoutModifiedMessage
{
    public static readonly string s_loadoutModified = "EVENT_LOADOUT_MODIFIED";

    public static WebSocketEvent Build(IReadOnlyList<string> loadoutIds)
    {
        return new WebSocketEvent
        {
            Event = s_loadoutModified,
            Data = new LoadoutModifiedData
            {
                LoadoutIds = loadoutIds
            }
        };
    }

    public sealed record LoadoutModifiedData
    {
        [JsonPropertyName("version")] public int Version { get; init; } = 1;

        /// <summary>
        /// Written under the JSON key "loadout_ids", an underscore name, while the other payloads
        /// use camelCase keys.
        /// </summary>
        [JsonPropertyName("loadout_ids")] public required IReadOnlyList<string> LoadoutIds { get; init; }
    }
}
