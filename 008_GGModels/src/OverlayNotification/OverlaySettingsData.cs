/*
 * JSON shape holding lists of overlay settings grouped by string key, plus a list of product
 * overlay settings; both start empty rather than null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public sealed record OverlaySettingsData
{
    [JsonPropertyName("settings")] public Dictionary<string, List<OverlaySetting>> Settings { get; set; } = [];

    [JsonPropertyName("productsettings")]
    public List<ProductOverlaySetting> ProductSettings { get; set; } = [];
}
