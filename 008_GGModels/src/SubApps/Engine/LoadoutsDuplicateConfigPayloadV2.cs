/*
 * Request body for duplicating a config: the new name plus a profile's name, ID and type, all as
 * strings under camelCase keys.
 */
using System.Text.Json.Serialization;

namespace GG.Models.SubApps.Engine;

public sealed record LoadoutsDuplicateConfigPayloadV2(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("profileName")] string ProfileName,
    [property: JsonPropertyName("profileId")] string ProfileId,
    [property: JsonPropertyName("profileType")] string ProfileType
);
