using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// Represents a collection of available presets.
/// </summary>
public sealed record PresetListV1()
{
    /// <summary>
    /// Gets the version of the preset list schema.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; } = 1;

    /// <summary>
    /// Gets or sets the list of available presets.
    /// </summary>
    [JsonPropertyName("presets")]
    public List<PresetInfoV1> Presets { get; set; } = [];
}
