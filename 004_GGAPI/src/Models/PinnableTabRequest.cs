/*
 * Request body with a tab name and pinned flag; both JSON properties must be present.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace GG.API.Models;

public record PinnableTabRequest
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("isPinned")]
    public required bool IsPinned { get; set; }
}
