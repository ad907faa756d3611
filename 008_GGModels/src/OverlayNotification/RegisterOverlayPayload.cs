/*
 * Carries a sub-app id, product name and overlays under camelCase JSON names. Overlays starts
 * empty, while SubAppId and ProductName start null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public record RegisterOverlayPayload
{
    [JsonPropertyName("subAppId")]
    public string SubAppId { get; set; }

    [JsonPropertyName("productName")]
    public string ProductName { get; set; }

    [JsonPropertyName("overlays")]
    public IReadOnlyList<Overlay> Overlays { get; set; } = [];
}
