/*
 * Holds the same two collections as OverlaySettingsData but without key attributes, so their JSON
 * names follow the serializer's naming policy.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public sealed record Overlays
{
    public Dictionary<string, List<OverlaySetting>> Settings { get; set; } = [];

    public List<ProductOverlaySetting> ProductSettings { get; set; } = [];
}
