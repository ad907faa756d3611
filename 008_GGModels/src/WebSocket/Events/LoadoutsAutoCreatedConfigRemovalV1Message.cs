/*
 * Builds the event for removing auto-created loadout configs. The payload is a version-1 record
 * holding the config ids to remove, serialized under the key "configIds".
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace GG.Models.WebSocket.Events;

public static class LoadoutsAutoCreatedConfigRemovalV1Message
{
    public static readonly string s_loadoutsAutoCreatedConfigRemovalV1 = "EVENT_LOADOUTS_REMOVE_AUTO_CREATED_CONFIGS";

    public static WebSocketEvent Build(IReadOnlyList<string> configIds)
    {
        return new WebSocketEvent
        {
            Event = s_loadoutsAutoCreatedConfigRemovalV1,
            Data = new LoadoutAutoCreatedConfigRemovalV1Data
            {
                ConfigIds = configIds
            }
        };
    }

    public sealed record LoadoutAutoCreatedConfigRemovalV1Data
    {
        /// <summary>
        /// Set by the initializer and left unchanged by Build, so every message from this builder
        /// reports version 1.
        /// </summary>
        [JsonPropertyName("version")] public int Version { get; init; } = 1;

        [JsonPropertyName("configIds")] public required IReadOnlyList<string> ConfigIds { get; init; }
    }
}
