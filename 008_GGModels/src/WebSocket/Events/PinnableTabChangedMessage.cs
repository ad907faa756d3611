/*
 * Builds the event reporting that a pinnable tab, named by the caller, was pinned or unpinned.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class PinnableTabChangedMessage
{
    public static readonly string s_pinnableTabChanged = "EVENT_PINNABLE_TAB_CHANGED";

    public static WebSocketEvent Build(string name, bool isPinned)
    {
        return new WebSocketEvent
        {
            Event = s_pinnableTabChanged,
            Data = new PinnableTabChangedData
            {
                Name = name,
                IsPinned = isPinned
            }
        };
    }

    /// <summary>
    /// Internal, so code outside this assembly gets this payload only through Build.
    /// </summary>
    internal sealed record PinnableTabChangedData
    {
        [JsonPropertyName("name")] public required string Name { get; set; }

        /// <summary>
        /// Typed object yet assigned a bool. System.Text.Json serializes object-typed properties by
        /// their runtime type, so the JSON still holds true or false.
        /// </summary>
        [JsonPropertyName("isPinned")] public required object IsPinned { get; set; }
    }
}
