/*
 * Models one loadout binding as a type and value string pair plus its data, using snake_case JSON
 * keys.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutBindingWithData
{
    [JsonPropertyName("binding_type")]
    public required string BindingType { get; set; }

    [JsonPropertyName("binding_value")]
    public required string BindingValue { get; set; }

    /// <summary>
    /// Starts as a new object, so Data is non-null when binding_data is absent from the JSON.
    /// </summary>
    [JsonPropertyName("binding_data")]
    public LoadoutBindingData Data { get; set; } = new();
}
