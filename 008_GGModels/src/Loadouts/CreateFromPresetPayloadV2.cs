/*
 * Carries a single profile id, serialized under the camelCase JSON key profileId.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record CreateFromPresetPayloadV2(
    [property: JsonPropertyName("profileId")]
    string ProfileId);
