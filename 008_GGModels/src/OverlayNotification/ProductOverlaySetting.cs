using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// One product's overlay settings as the old app returns them; kept as they came.
/// </summary>
public sealed record ProductOverlaySetting
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; } = [];
}
