using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// Basic metadata for a preset.
/// </summary>
public sealed record PresetInfoV1()
{
    /// <summary>
    /// Gets or sets the unique identifier of the preset.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the display name of the preset.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the metadata of the preset.
    /// </summary>
    [JsonPropertyName("preset_metadata")]
    public required string PresetMetadata { get; set; }

    /// <summary>
    /// Gets or sets the preset type.
    /// </summary>
    [JsonPropertyName("preset_type")]
    public required string PresetType { get; set; }

    /// <summary>
    /// Gets or sets which games this preset is valid for.
    /// </summary>
    [JsonPropertyName("game_ids")]
    public List<string> GameIds { get; set; } = [];
}
