using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// Represents a relationship between a loadout and a binding
/// </summary>
public sealed record LoadoutBinding
{
    /// <summary>
    /// The type of binding relationship
    /// like "LaunchOptionFlag" 
    /// </summary>
    [JsonPropertyName("binding_type")]
    public required string BindingType { get; set; }

    /// <summary>
    /// The value of the binding relationship
    /// like the actually flag "-novid"
    /// if the binding type == LaunchOptionFlag
    /// </summary>
    [JsonPropertyName("binding_value")]
    public required string BindingValue { get; set; }
}
