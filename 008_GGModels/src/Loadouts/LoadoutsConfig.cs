using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
///     Represents the configuration details for a loadout, including its type, metadata, and unique identifier.
/// </summary>
public sealed record LoadoutsConfig
{
    /// <summary>
    ///     Defines the configuration type for a loadout, determining how it is structured and utilized.
    /// </summary>
    [JsonPropertyName("config_type")]
    public required string ConfigType { get; init; }

    /// <summary>
    ///     Represents the metadata for the configuration, encapsulated as a string. This property allows additional
    ///     descriptive information to be associated with the loadout configuration.
    /// </summary>
    [JsonPropertyName("config_metadata")]
    public string ConfigMetadata { get; init; } = string.Empty;

    /// <summary>
    ///     Gets the unique identifier of the loadout configuration. This identifier is used to uniquely
    ///     reference a specific loadout configuration within the system.
    /// </summary>
    [JsonPropertyName("config_id")]
    public required string ConfigId { get; init; }
}
