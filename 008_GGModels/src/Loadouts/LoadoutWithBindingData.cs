using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GG.Models.InputLib;

namespace GG.Models.Loadouts;

/// <summary>
/// Represents a loadout with its associated binding data.
/// </summary>
public sealed record LoadoutWithBindingData()
{
    /// <summary>
    /// Gets or sets the unique identifier of the loadout.
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; set; }

    /// <summary>
    /// Gets or sets the display name of the loadout.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets when the loadout was created.
    /// </summary>
    [JsonPropertyName("creationTime")]
    public DateTimeOffset CreationTime { get; set; }

    /// <summary>
    /// Gets or sets the last time the loadout was deployed.
    /// </summary>
    [JsonPropertyName("lastDeployTime")]
    public DateTimeOffset LastDeployTime { get; set; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Gets or sets the last time the loadout was manually deployed.
    /// </summary>
    [JsonPropertyName("lastManualDeployTime")]
    public DateTimeOffset LastManualDeployTime { get; set; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Gets or sets game-specific configuration.
    /// </summary>
    [JsonPropertyName("configs")]
    public List<LoadoutsConfig> Configs { get; set; } = [];

    /// <summary>
    /// Gets or sets the bindings associated with the loadout.
    /// </summary>
    [JsonPropertyName("bindings")]
    public List<LoadoutBindingWithData> Bindings { get; set; } = [];
}
