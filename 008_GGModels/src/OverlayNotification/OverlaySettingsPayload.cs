/*
 * Overlay settings body whose two nullable ints can each be null when unset.
 */
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public record OverlaySettingsPayload
{
    [JsonPropertyName("enabled")]
    public int? Enabled { get; set; }

    [JsonPropertyName("position")]
    public int? Position { get; set; }
}
