using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// The loadout to return from the API to the core.
/// </summary>
public sealed record Loadout
{
    /// <summary>
    /// Unique identifier for the loadout
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; set; }

    /// <summary>
    /// Display name of the loadout
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Time when the loadout was created
    /// </summary>
    [JsonPropertyName("creationTime")]
    public DateTimeOffset CreationTime { get; set; }

    /// <summary>
    /// Time of the last deployment
    /// </summary>
    [JsonPropertyName("lastDeployTime")]
    public DateTimeOffset LastDeployTime { get; set; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Time of the last manual deployment
    /// </summary>
    [JsonPropertyName("lastManualDeployTime")]
    public DateTimeOffset LastManualDeployTime { get; set; } = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Collection of configs associated with this loadout
    /// </summary>
    [JsonPropertyName("configs")]
    public List<LoadoutsConfig> Configs { get; set; } = [];

    /// <summary>
    /// Collection of bindings associated with this loadout
    /// </summary>
    [JsonPropertyName("bindings")]
    public List<LoadoutBinding> Bindings { get; set; } = [];
}
