using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// One overlay's settings as the old app returns them; no member is read here, so the keys are kept
/// as they came.
/// </summary>
public sealed record OverlaySetting
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Values { get; set; } = [];
}
