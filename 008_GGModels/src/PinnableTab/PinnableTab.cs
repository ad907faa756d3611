/*
 * One tab entry whose name must be set when the object is created and whose pinned flag defaults
 * to false.
 */
using System.Text.Json.Serialization;

namespace GG.Models.PinnableTab;

public record PinnableTab
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("isPinned")]
    public bool IsPinned { get; set; }
}
