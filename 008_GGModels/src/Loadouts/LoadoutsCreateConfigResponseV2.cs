/*
 * Wraps a single config id read from the camelCase configId JSON key.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutsCreateConfigResponseV2(
    [property: JsonPropertyName("configId")]
    string ConfigId);
